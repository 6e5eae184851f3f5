using AlroVo;

namespace AllaVik
{
    /// <summary>
    /// old OMB base station; the settings name no firmware for it, so it cannot be rescued
    /// </summary>
    internal class OMB : IUpdateable
    {
        internal OMB() : base(FWNetworkDeviceType.OMB) { }
    }
}
