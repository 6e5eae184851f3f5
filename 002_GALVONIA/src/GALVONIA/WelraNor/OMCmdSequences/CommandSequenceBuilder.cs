using GALVONIA.WelraNor.Devices;
using GALVONIA.WelraNor.Devices.Hermes;
using GALVONIA.WelraNor.Hermes.Commands;
using GALVONIA.WelraNor.OMCmdSequences.Classic;
using GALVONIA.WelraNor.OMCmdSequences.Classic.BeltPrinter;
using GALVONIA.WelraNor.OMCmdSequences.Classic.Drawing;
using GALVONIA.WelraNor.OMCmdSequences.Classic.Files;
using GALVONIA.WelraNor.OMCmdSequences.Classic.IsoTXP;
using GALVONIA.WelraNor.OMCmdSequences.Classic.Legic;
using GALVONIA.WelraNor.OMCmdSequences.Classic.List;

namespace GALVONIA.WelraNor.OMCmdSequences
{
    /// <summary>
    /// Creates the command builder a device's Commands hands out: the Hermes builder for a
    /// Hermes device, else the classic builder with its file, list, ISO transponder, LEGIC,
    /// belt printer and drawing groups.
    /// </summary>
    internal static class CommandSequenceBuilder
    {
        public static ICommands CreateCommandBuilder(IDevice device)
        {
            if (device is HermesDevice)
                return new HermesCommandBuilder();

            CommandBuilder cb = new CommandBuilder();
            cb.File = new FileCommandBuilder(cb);
            cb.List = new ListCommandBuilder(cb, new ListCommandBridge(device));
            cb.IsoTxp = new IsoTxpCommandBuilder(cb);
            cb.Legic = new LegicCommandBuilder(cb);
            cb.BeltPrinter = new BeltPrinterCommandBuilder(cb);
            cb.Drawing = new DrawingCommandBuilder(cb);
            return cb;
        }
    }
}
