namespace AlroVo
{
    internal enum DeviceType
    {
        LEO = 0,
        LEO_2 = 32,
        MAX = 64,
        DON = 128,
        HERMES = 224,
        CAESAR = 480,

        /// <summary>
        /// These values equal 0xFF01 and up, matching the GALVONIANetworkDeviceType codes for OMT,
        /// ROUTER and OMB.
        /// </summary>
        OMT = 65281,
        ROUTER = 65282,
        OMB = 65283,
        OMB_SLAVE = 65284,
        OMB_2 = 65285,
        OMB_3 = 65286,
        RF_PRINTERSTATION = 2048,
        UNDEFINED = 65535
    }
}
