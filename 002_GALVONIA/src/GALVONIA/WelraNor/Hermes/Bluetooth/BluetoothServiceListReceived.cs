/*
 * Parameterless callback that IBluetooth.GetBTServices takes to signal completion.
 */
namespace GALVONIA.WelraNor.Hermes.Bluetooth
{
    internal delegate void BluetoothServiceListReceived();
}
