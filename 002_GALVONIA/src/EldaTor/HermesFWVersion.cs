/*
 * Pairs a device type with a version string in two private fields.
 */
using GALVONIA.WelraNor.Devices;

namespace EldaTor
{
    class HermesFWVersion
    {
        GALVONIADeviceType _type;
        string _version;
    }
}
