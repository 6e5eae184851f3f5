/*
 * Handler signature for events that carry DeviceTypeDeterminedEventArgs, with the raising object
 * as sender.
 */
namespace AllaVik
{
    internal delegate void DeviceTypeDeterminedEventHandler(object sender, DeviceTypeDeterminedEventArgs e);
}
