/*
 * Byte open modes built from bits; for example, ReadWrite 0x03 is Read 0x01 plus bit 0x02.
 */
using System;

namespace GALVONIA.WelraNor.Hermes.FileIO
{
    [Flags]
    internal enum OpenFileMode : byte
    {
        Read = 0x01,
        ReadWrite = 0x03,
        WriteErase = 0x06,
        ReadWriteErase = 0x07
    }
}
