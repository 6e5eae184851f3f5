/*
 * Derives from the belt printer command builder, passing the target ID straight to the base
 * constructor and adding no behavior of its own.
 */
using GALVONIA.WelraNor.Hermes.Commands;

namespace GALVONIA.WelraNor.Hermes.Bluetooth
{
    class BeltPrinterMacroCommands : BeltPrinterCommands
    {
        /// <summary>
        /// C'Tor
        /// </summary>
        /// <param name="targetId"></param>
        internal BeltPrinterMacroCommands(int targetId)
            : base (targetId)
        {

        }
    }
}
