/*
 * Defines callbacks for a file and directory scan, filters that accept or reject names, and
 * transforms that rewrite file and directory names separately.
 */
namespace ICSharpCode.SharpZipLib.Core {
    /// <summary>
    /// The completed-file and per-file handlers share ScanEventArgs, and the two failure handlers
    /// share ScanFailureEventArgs.
    /// </summary>
    internal delegate void CompletedFileHandler(object sender, ScanEventArgs e);
    internal delegate void DirectoryFailureHandler(object sender, ScanFailureEventArgs e);
    internal delegate void FileFailureHandler(object sender, ScanFailureEventArgs e);
    internal interface INameTransform {
        string TransformFile(string name);
        string TransformDirectory(string name);
    }
    internal interface IScanFilter {
        bool IsMatch(string name);
    }
    internal delegate void ProcessDirectoryHandler(object sender, DirectoryEventArgs e);
    internal delegate void ProcessFileHandler(object sender, ScanEventArgs e);
    internal delegate void ProgressHandler(object sender, ProgressEventArgs e);
}
