/*
 * Byte event codes that the device service reports: power on, power state changes and flip state
 * changes.
 */
namespace GALVONIA.WelraNor.Hermes.DeviceService
{
    internal enum DeviceEvent : byte
    {
        POWER_ON = 0x01,
        POWER_STATE_CHANGED = 0x03,
        FLIP_STATE_CHANGED = 0x04
    }
}
