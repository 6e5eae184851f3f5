/*
 * Binds the generic macro to the belt printer command types, so that printer commands can be
 * written as a numbered macro file.
 */
using GALVONIA.WelraNor.Devices.Hermes;
using GALVONIA.WelraNor.Hermes.Commands;

namespace GALVONIA.WelraNor.Hermes.Bluetooth
{
    class BeltPrinterMacro : Macro<BeltPrinterMacroCommands, IBeltPrinterCommands>, IBeltPrinterMacro

    {
        internal BeltPrinterMacro(IHermesDevice device)
            : base(device)
        {

        }
    }
}
