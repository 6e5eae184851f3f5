/*
 * Byte diagnostics command codes; ECHO_REQUEST, at value one, is the only member.
 */
namespace GALVONIA.WelraNor.Hermes.Diagnostics
{
    internal enum DiagnosticsCommand : byte
    {
        ECHO_REQUEST = 0x01
    }
}
