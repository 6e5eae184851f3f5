/*
 * File IO action codes, from reading a file at zero to getting status at two.
 */
namespace GALVONIA.WelraNor.Hermes.FileIO
{
    internal enum FileIOAction
    {
        ReadFile = 0x00,
        ListDirectory = 0x01,
        GetStatus = 0x02
    }
}
