/*
 * Byte file IO event codes; CheckSum shares 0x81 with the GetCheckSum command.
 */
namespace GALVONIA.WelraNor.Hermes.Forms
{
    internal enum HermesFileIOEvent : byte
    {
        ReadSucceeded = 0x21,
        CheckSum = 0x81
    }
}
