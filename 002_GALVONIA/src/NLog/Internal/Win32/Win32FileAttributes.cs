/*
 * Mirrors Win32 file attribute and flag bits as a combinable enum.
 */
namespace NLog.Internal.Win32 {
    [System.Flags]
    internal enum Win32FileAttributes : int {
        Readonly = 1,
        Hidden = 2,
        System = 4,
        Archive = 32,
        Device = 64,
        Normal = 128,
        Temporary = 256,
        SparseFile = 512,
        ReparsePoint = 1024,
        Compressed = 2048,
        NotContentIndexed = 8192,
        Encrypted = 16384,
        /// <summary>
        /// WriteThrough is bit 31, which reads as negative in a signed int.
        /// </summary>
        WriteThrough = -2147483648,
        NoBuffering = 536870912,
        DeleteOnClose = 67108864,
        PosixSemantics = 16777216,
    }
}
