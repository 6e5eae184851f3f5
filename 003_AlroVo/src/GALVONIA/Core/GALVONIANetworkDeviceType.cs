/*
 * Device kind codes from 0xFF01 upward, with 0xFFFF for an undefined kind.
 */
namespace GALVONIA.Core
{
    internal enum GALVONIANetworkDeviceType
    {
        OMT = 0xFF01,
        ROUTER = 0xFF02,
        OMB = 0xFF03,
        OMB_SLAVE = 0xFF04,
        ROUTER_LIGHT = 0xFF05,
        ROUTER_OMT = 0xFF06,
        OMT_BASE = 0xFF07,
        UNDEFINED = 0xFFFF
    }
}
