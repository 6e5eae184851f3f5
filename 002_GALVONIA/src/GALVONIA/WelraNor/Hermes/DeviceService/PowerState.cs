/*
 * Int-backed power state codes, running from power off at zero to wake-up at two.
 */
namespace GALVONIA.WelraNor.Hermes.DeviceService
{
    internal enum PowerState
    {
        POWEROFF = 0x00,
        STANDBY = 0x01,
        WAKEUP = 0x02
    }
}
