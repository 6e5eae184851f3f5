/*
 * Byte diagnostics event codes; the echo reply uses value one, the same value as the echo request
 * command.
 */
namespace GALVONIA.WelraNor.Hermes.Diagnostics
{
    internal enum DiagnosticsEvent : byte
    {
        ECHO_REPLY = 0x01
    }
}
