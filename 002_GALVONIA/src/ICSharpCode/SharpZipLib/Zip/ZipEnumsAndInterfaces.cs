/*
 * Declares zip vocabularies and plug-in contracts: method and encryption codes, header flag bits,
 * host ids, and interfaces for storage during updates, entry sources, entry creation, tagged extra
 * data and testing.
 */
namespace ICSharpCode.SharpZipLib.Zip {
    /// <summary>
    /// Values are the numeric method codes of the zip format, so they are not contiguous: Stored 0,
    /// Deflated 8, Deflate64 9, BZip2 11.
    /// </summary>
    internal enum CompressionMethod : int {
        Stored = 0,
        Deflated = 8,
        Deflate64 = 9,
        BZip2 = 11,
        WinZipAES = 99,
    }
    internal enum EncryptionAlgorithm : int {
        None = 0,
        PkzipClassic = 1,
        Des = 26113,
        RC2 = 26114,
        TripleDes168 = 26115,
        TripleDes112 = 26121,
        Aes128 = 26126,
        Aes192 = 26127,
        Aes256 = 26128,
        RC2Corrected = 26370,
        Blowfish = 26400,
        Twofish = 26401,
        RC4 = 26625,
        /// <summary>
        /// Unknown is 65535, the top of the 16-bit range.
        /// </summary>
        Unknown = 65535,
    }
    internal enum FileUpdateMode : int {
        Safe = 0,
        Direct = 1,
    }
    /// <summary>
    /// Every member is a single bit except Method, which is 6 = 2 | 4 and spans two bits. Test it
    /// with a mask, since a value with only bit 2 set does not equal Method.
    /// </summary>
    [System.Flags]
    internal enum GeneralBitFlags : int {
        Encrypted = 1,
        Method = 6,
        Descriptor = 8,
        ReservedPKware4 = 16,
        Patched = 32,
        StrongEncryption = 64,
        Unused7 = 128,
        Unused8 = 256,
        Unused9 = 512,
        Unused10 = 1024,
        UnicodeText = 2048,
        EnhancedCompress = 4096,
        HeaderMasked = 8192,
        ReservedPkware14 = 16384,
        ReservedPkware15 = 32768,
    }
    internal enum HostSystemID : int {
        Msdos = 0,
        Amiga = 1,
        OpenVms = 2,
        Unix = 3,
        VMCms = 4,
        AtariST = 5,
        OS2 = 6,
        Macintosh = 7,
        ZSystem = 8,
        Cpm = 9,
        WindowsNT = 10,
        MVS = 11,
        Vse = 12,
        AcornRisc = 13,
        Vfat = 14,
        AlternateMvs = 15,
        BeOS = 16,
        Tandem = 17,
        OS400 = 18,
        OSX = 19,
        /// <summary>
        /// WinZipAES 99 has the same value as the CompressionMethod member of that name; the other
        /// members run from 0 to 19 without gaps.
        /// </summary>
        WinZipAES = 99,
    }
    /// <summary>
    /// UpdateMode reports Safe or Direct. Dispose is declared as a plain member, so the interface
    /// is not IDisposable and a using statement cannot take it through this type.
    /// </summary>
    internal interface IArchiveStorage {
        FileUpdateMode UpdateMode {
            get;
        }
        System.IO.Stream GetTemporaryOutput();
        System.IO.Stream ConvertTemporaryToFinal();
        System.IO.Stream MakeTemporaryCopy(System.IO.Stream stream);
        System.IO.Stream OpenForDirectUpdate(System.IO.Stream stream);
        void Dispose();
    }
    internal interface IDynamicDataSource {
        /// <summary>
        /// Unlike IStaticDataSource, the stream is chosen for each entry from the entry and its
        /// name.
        /// </summary>
        System.IO.Stream GetSource(ZipEntry entry, string name);
    }
    internal interface IEntryFactory {
        ZipEntry MakeFileEntry(string fileName);
        ZipEntry MakeFileEntry(string fileName, bool useFileSystem);
        ZipEntry MakeDirectoryEntry(string directoryName);
        ZipEntry MakeDirectoryEntry(string directoryName, bool useFileSystem);
        ICSharpCode.SharpZipLib.Core.INameTransform NameTransform {
            get;
            set;
        }
    }
    internal interface IStaticDataSource {
        System.IO.Stream GetSource();
    }
    internal interface ITaggedData {
        short TagID {
            get;
        }
        void SetData(byte[] data, int offset, int count);
        byte[] GetData();
    }
    internal interface ITaggedDataFactory {
        ITaggedData Create(short tag, byte[] data, int offset, int count);
    }
    internal enum TestOperation : int {
        Initialising = 0,
        EntryHeader = 1,
        EntryData = 2,
        EntryComplete = 3,
        MiscellaneousTests = 4,
        Complete = 5,
    }
    internal enum TestStrategy : int {
        FindFirstError = 0,
        FindAllErrors = 1,
    }
    internal enum UseZip64 : int {
        Off = 0,
        On = 1,
        Dynamic = 2,
    }
    internal delegate void ZipTestResultHandler(TestStatus status, string message);
}
