/*
 * Coarse device categories, with OTHER for anything outside the named kinds.
 */
namespace AllaVik
{
    public enum SimpleDeviceType
    {
        OMB,
        OMR,
        OMR_2,
        OMT,
        OTHER
    }
}
