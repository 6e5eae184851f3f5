using AlroVo;

namespace AllaVik
{
    /// <summary>
    /// OMB2 base station
    /// </summary>
    internal class OMB_2 : IUpdateable
    {
        internal OMB_2() : base(FWNetworkDeviceType.OMB2) { }
    }
}
