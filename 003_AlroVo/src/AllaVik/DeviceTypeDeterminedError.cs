/*
 * Error outcomes of determining a device type; None means no error.
 */
namespace AllaVik
{
    internal enum DeviceTypeDeterminedError
    {
        None,
        UnknownDevicetype,
        OMB,
        NewOMB2WithIncompatibleFirmware
    }
}
