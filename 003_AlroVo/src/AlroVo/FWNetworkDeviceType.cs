/*
 * Network device kinds numbered 0x0000 through 0x0007, covering OMB, router, OMT and Columbus
 * variants.
 */
namespace AlroVo
{
    internal enum FWNetworkDeviceType
    {
        OMB = 0x0000,
        OMB2 = 0x0001,
        OMB3 = 0x0002,
        Router = 0x0003,
        Router2 = 0x0004,
        OMT_Master = 0x0005,
        OMT_Slave = 0x0006,
        Columbus = 0x0007
    }
}
