/*
 * Directory listing flags; ListMinimum is zero, so combining it with other flags adds no bit.
 */
using System;

namespace GALVONIA.WelraNor.Hermes.FileIO
{
    [Flags]
    internal enum LsDirMode
    {
        ListMinimum = 0x00,
        ListSize = 0x01,
        ListCheckSum = 0x02,
        ListOwnerRights = 0x04
    }
}
