/*
 * Hermes device type codes; SOL, at value zero, is the only member.
 */
namespace GALVONIA.WelraNor.Hermes.Commands
{
    internal enum HermesDeviceType
    {
        SOL = 0x00,
    }
}
