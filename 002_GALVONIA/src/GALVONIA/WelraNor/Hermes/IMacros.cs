/*
 * Hermes macro service: resource path setters for macros and for printer macros, running macros by
 * integer ID, and loading forms by integer ID. The method names match the HermesMacroCommand
 * codes.
 */
using GALVONIA.WelraNor.Hermes.Commands;
using GALVONIA.WelraNor.Utils.Hermes;

namespace GALVONIA.WelraNor.Hermes
{
    /// <summary>
    /// Hermes Macro Service
    /// </summary>
    internal interface IMacros : IHermesService
    {

        void SetMacroResourcePath(string path);

        void SetPrinterMacroResourcePath(string path);

        void RunMacro(int macroID);

        void RunPrinterMacro(int macroID);

        void LoadForm(int formID);
    }
}
