/*
 * Callback that receives an int checksum; both IData.GetChecksum and IResources.GetChecksum take
 * it.
 */
namespace GALVONIA.WelraNor.Hermes.FileIO
{
    internal delegate void ChecksumCallback(int checksum);
}
