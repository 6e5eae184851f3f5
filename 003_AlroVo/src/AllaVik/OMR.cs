using AlroVo;

namespace AllaVik
{
    /// <summary>
    /// router (legacy ROUTERVER firmware)
    /// </summary>
    internal class OMR : IUpdateable
    {
        internal OMR() : base(FWNetworkDeviceType.Router) { }
    }
}
