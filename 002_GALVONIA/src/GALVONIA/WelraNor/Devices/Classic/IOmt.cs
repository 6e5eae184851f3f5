using GALVONIA.WelraNor.OMCmdSequences.Classic;
using GALVONIA.WelraNor.Utils;

namespace GALVONIA.WelraNor.Devices.Classic
{
    /// <summary>
    /// Represents an OM terminal device.
    /// </summary>
    internal interface IOmt : IClassicDevice, IOMCommIn
    {
        /// <summary>
        /// Gets the device specific commands.
        /// </summary>
        /// <value>
        /// The device specific commands.
        /// </value>
        IOmtCommands Commands { get; }
    }
}
