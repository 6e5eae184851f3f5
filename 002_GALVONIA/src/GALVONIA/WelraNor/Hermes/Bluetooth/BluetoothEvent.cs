namespace GALVONIA.WelraNor.Hermes.Bluetooth
{
    /// <summary>
    /// Available BT event
    /// </summary>
    internal enum BluetoothEvent
    {
        /// <summary>
        /// Answer to GetBluetoothServiceList.
        /// </summary>
        BluetoothDeviceListReceived = 0x02
    }
}
