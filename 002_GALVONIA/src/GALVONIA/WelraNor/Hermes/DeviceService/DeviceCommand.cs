/*
 * Byte command codes for the device service: starting a session and enabling events.
 */
namespace GALVONIA.WelraNor.Hermes.DeviceService
{
    internal enum DeviceCommand : byte
    {
        START_SESSION = 0x01,
        ENABLE_POWERSTATE_EVENTS = 0x02,
        ENABLE_FLIPSTATE_EVENTS = 0x03
    }
}
