/*
 * Flag set of directory entry rights whose bits combine; for example, Read|Write is 0x06.
 */
using System;
namespace GALVONIA.WelraNor.Hermes.FileIO
{
    [Flags]
    internal enum DirEntryAccessRights
    {
        None = 0,

        Execute = 0x01,
        Write = 0x02,
        Read = 0x04
    }
}
