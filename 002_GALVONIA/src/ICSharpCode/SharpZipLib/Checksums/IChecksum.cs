/*
 * Defines a running checksum: reset it, feed it single values or byte ranges, then read Value.
 */
namespace ICSharpCode.SharpZipLib.Checksums {
    internal interface IChecksum {
        long Value {
            get;
        }
        void Reset();
        void Update(int value);
        void Update(byte[] buffer);
        void Update(byte[] buffer, int offset, int count);
    }
}
