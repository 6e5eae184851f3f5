namespace GALVONIA.WelraNor.Hermes.Diagnostics
{
    /// <summary>
    /// Commands of the device's debug input (CommandSource.CommandSources.CommandStation_Input):
    /// SET_LOG_FILTER_COMMAND is followed by channel, minimum log level and the 32-bit source mask,
    /// low byte first.
    /// </summary>
    internal enum DebugCommands : byte
    {
        SET_LOG_FILTER_COMMAND = 0x01
    }

    /// <summary>
    /// Service ids of the device's command sources beside the Hermes services.
    /// </summary>
    internal static class CommandSource
    {
        internal static class CommandSources
        {
            /// <summary>
            /// The debug command input; the id follows the Hermes service ids DIAGNOSTICS 0x80 and
            /// MACROS 0x81.
            /// </summary>
            public const int CommandStation_Input = 0x82;
        }
    }
}
