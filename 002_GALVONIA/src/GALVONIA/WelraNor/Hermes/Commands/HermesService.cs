/*
 * Hermes service identifiers. The enum is int-backed, so UNKNOWN can be 0xFFFF, outside the byte
 * range the other values use. ICommandBlock exposes the same identifier both as Service and as the
 * integer ServiceByVal.
 */
namespace GALVONIA.WelraNor.Hermes.Commands
{
    /// <summary>
    /// Defines available Hermes Service IDs
    /// </summary>
    internal enum HermesService
    {
        DEVICE =                0x00,
        FILE_IO =               0x01,
        FRONTEND =              0x02,
        BLUETOOTH =             0x10,
        DIAGNOSTICS =           0x80,
        MACROS =                0x81,
        MAINTENANCE =           0x0F,
        UNKNOWN =               0xFFFF
    }
}
