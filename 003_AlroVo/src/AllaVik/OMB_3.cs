using AlroVo;

namespace AllaVik
{
    /// <summary>
    /// OMB3 base station
    /// </summary>
    internal class OMB_3 : IUpdateable
    {
        internal OMB_3() : base(FWNetworkDeviceType.OMB3) { }
    }
}
