namespace GALVONIA.WelraNor.Hermes.Bluetooth
{
    /// <summary>
    /// Available BT service types
    /// </summary>
    internal enum BTServiceType
    {
        /// <summary>
        /// Wire values are 16-bit; UNKNOWN marks a service code this enum does not list.
        /// </summary>
        BELTPRINTER = 0x0000,
        UNKNOWN = 0xFFFF
    }
}
