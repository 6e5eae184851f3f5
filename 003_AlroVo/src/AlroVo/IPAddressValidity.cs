/*
 * Outcomes of IP address checks: acceptable, or the reason for rejection.
 */
namespace AlroVo
{
    internal enum IPAddressValidity
    {
        Okay,
        InvalidIPAddress,
        EqualsNetworkAddress,
        EqualsBroadcastAddress,
        IsReservedAddress

    }
}
