/*
 * Byte seek origins, numbered one to four: the start of the file, the left or right of the current
 * position, and the end of the file.
 */
namespace GALVONIA.WelraNor.Hermes.FileIO
{
    internal enum SeekOffsetType : byte
    {
        BeginningOfFile = 0x01,
        CurrentPositionToLeft = 0x02,
        CurrentPositionToRight = 0x03,
        EndOfFile = 0x04
    }
}
