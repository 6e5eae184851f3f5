using GALVONIA.WelraNor.OMCmdSequences.Classic;
using GALVONIA.WelraNor.Utils;


namespace GALVONIA.WelraNor.Devices.Classic
{
    /// <summary>
    /// Represents a MAX handheld terminal.
    /// </summary>
    internal interface IMax : IClassicDevice, IOMCommIn
    {
        /// <summary>
        /// Gets the device specific commands.
        /// </summary>
        /// <value>
        /// The device specific commands.
        /// </value>
        IMaxCommands Commands { get; }
    }
}
