/*
 * Collapses the detailed network device type looked up for a serial number into one of four simple
 * categories used by this tool.
 */
using GALVONIA.Core;

namespace AllaVik
{
    public class DeviceTypes
    {
        public static SimpleDeviceType GetNetworkDeviceType(int serialNumber)
        {
            // Any device type with no case below keeps this OTHER value.
            SimpleDeviceType type = SimpleDeviceType.OTHER;
            switch (NetworkDevices.GetNetworkDeviceType(serialNumber))
            {
                case GALVONIANetworkDeviceType.OMB:
                case GALVONIANetworkDeviceType.OMB_SLAVE:
                    type = SimpleDeviceType.OMB;
                    break;
                // Both the router-with-OMT and base variants count as OMT, while plain and light
                // routers become OMR.
                case GALVONIANetworkDeviceType.OMT:
                case GALVONIANetworkDeviceType.ROUTER_OMT:
                case GALVONIANetworkDeviceType.OMT_BASE:
                    type = SimpleDeviceType.OMT;
                    break;
                case GALVONIANetworkDeviceType.ROUTER:
                case GALVONIANetworkDeviceType.ROUTER_LIGHT:
                    type = SimpleDeviceType.OMR;
                    break;

            }
            return type;
        }
    }

}
