namespace GALVONIA.WelraNor.Hermes.Maintenance
{
    /// <summary>
    /// This enumeration contains the possible setup exit modes.
    /// </summary>
    internal enum SetupExitModes
    {
        /// <summary>
        /// The setup dialog was cancelled.
        /// </summary>
        Cancelled = 0x00,
        /// <summary>
        /// The setup dialog was accepted.
        /// </summary>
        Accepted = 0x01,
    }
}
