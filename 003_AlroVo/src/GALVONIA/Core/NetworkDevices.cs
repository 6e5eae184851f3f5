namespace GALVONIA.Core
{
    internal class NetworkDevices
    {
        /// <summary>
        /// Retrieves the device type for a certain serial number
        /// </summary>
        /// <param name="serialNumber">The serial number</param>
        /// <returns>The device type of any device with this serial number</returns>
        public static GALVONIANetworkDeviceType GetNetworkDeviceType(int serialNumber)
        {
            // OMT 
            if (((serialNumber >= 5000) && (serialNumber <= 6655)) || ((serialNumber >= 6752) && (serialNumber <= 9095)))
                return GALVONIANetworkDeviceType.OMT;
            // Router OMT
            else if ((serialNumber >= 55000) && (serialNumber <= 58999))
                return GALVONIANetworkDeviceType.ROUTER_OMT;
            // Router Light
            else if ((serialNumber >= 59000) && (serialNumber <= 59999))
                return GALVONIANetworkDeviceType.ROUTER_LIGHT;
            // Router EWL
            else if ((serialNumber >= 60000) && (serialNumber <= 60999))
                return GALVONIANetworkDeviceType.ROUTER;
            // OMB
            else if ((serialNumber >= 50000) && (serialNumber <= 54999))
                return GALVONIANetworkDeviceType.OMB;
            else
                return GALVONIANetworkDeviceType.UNDEFINED;
        }
        
    }
}
