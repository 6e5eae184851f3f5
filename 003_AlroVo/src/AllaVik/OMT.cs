using AlroVo;

namespace AllaVik
{
    /// <summary>
    /// OMT, flashed with the master or the slave image.
    /// </summary>
    internal class OMT : IUpdateable
    {
        internal OMT(bool asMaster) : base(asMaster ? FWNetworkDeviceType.OMT_Master : FWNetworkDeviceType.OMT_Slave) { }
    }
}
