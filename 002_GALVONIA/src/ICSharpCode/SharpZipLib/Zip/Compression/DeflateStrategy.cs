/*
 * Deflate strategy choices; Default is 0, the value of an unset field.
 */
namespace ICSharpCode.SharpZipLib.Zip.Compression {
    internal enum DeflateStrategy : int {
        Default = 0,
        Filtered = 1,
        HuffmanOnly = 2,
    }
}
