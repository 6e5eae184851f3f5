/*
 * Command codes for the Bluetooth belt printer service; Send is the only member.
 */
namespace GALVONIA.WelraNor.Hermes.Bluetooth
{
    internal enum BluetoothBeltPrinterCommand
    {
        Send = 0x01
    }
}
