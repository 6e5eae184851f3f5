namespace GALVONIA.WelraNor.Hermes.Bluetooth
{
    /// <summary>
    /// Available BT commands
    /// </summary>
    internal enum BluetoothCommand
    {
        /// <summary>
        /// Asks the device for the Bluetooth services it can reach.
        /// </summary>
        GetBluetoothServiceList = 0x01
    }
}
