/*
 * Byte file IO command codes: open, close, seek, read, write and checksum request.
 */
namespace GALVONIA.WelraNor.Hermes.Forms
{
    internal enum HermesFileIOCommand : byte
    {
        OpenFile = 0x01,
        CloseFile = 0x02,
        Seek = 0x10,
        Read = 0x11,
        Write = 0x12,
        GetCheckSum = 0x81
    }
}
