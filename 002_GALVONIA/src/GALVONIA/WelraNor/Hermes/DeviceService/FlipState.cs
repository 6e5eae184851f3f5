/*
 * Two flip state values, with NORMAL at zero and INVERTED at one.
 */
namespace GALVONIA.WelraNor.Hermes.DeviceService
{
    internal enum FlipState
    {
        NORMAL = 0x00,
        INVERTED = 0x01
    }
}
