/*
 * Directory entry kinds: a file is one and a directory is two.
 */
namespace GALVONIA.WelraNor.Hermes.FileIO
{
    internal enum DirEntryType
    {
        File = 0x01,
        Directory = 0x02
    }
}
