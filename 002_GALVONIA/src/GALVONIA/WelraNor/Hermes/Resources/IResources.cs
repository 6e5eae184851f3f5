/*
 * Device resource management: record and keyboard definitions, images and a language. Init takes a
 * path, Download reports its progress through ProgressDelegate, and GetChecksum answers through
 * ChecksumCallback.
 */
using GALVONIA.WelraNor.Hermes.FileIO;

namespace GALVONIA.WelraNor.Hermes.Resources
{
    internal interface IResources
    {
        RecordDefinitions RecordDefinitions
        {
            get;
        }
        KeyboardDefinitions KeyboardDefinitions
        {
            get;
        }
        string Language { get; set; }
        Images Images
        {
            get;
        }
        void Init(string path);
        void Download(ProgressDelegate progress);
        void GetChecksum(ChecksumCallback callback);
    }
}
