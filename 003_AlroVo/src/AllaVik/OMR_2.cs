using AlroVo;

namespace AllaVik
{
    /// <summary>
    /// OMR2 router
    /// </summary>
    internal class OMR_2 : IUpdateable
    {
        internal OMR_2() : base(FWNetworkDeviceType.Router2) { }
    }
}
