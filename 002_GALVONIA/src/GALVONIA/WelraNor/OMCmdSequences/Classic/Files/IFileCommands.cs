/*
 * Declares the classic terminals' file commands as factories of ICommand. Files are opened and
 * deleted by name and extension, the extension given as a raw byte or as a FileExtension. Data is
 * read and written, and the Absolute variants also take an address. Sequence blocks are run by
 * their addresses, in this terminal or in a named file.
 */
using GALVONIA.WelraNor.Utils;

namespace GALVONIA.WelraNor.OMCmdSequences.Classic.Files
{
    /// <summary>
    /// File commands of the classic terminals.
    /// </summary>
    internal interface IFileCommands
    {
        ICommand Open(string name, byte ext, bool create, ushort fixedFileSize, byte[] initHeaderData);
        ICommand Open(string name, FileExtension ext, bool create);
        ICommand Open(string name, FileExtension ext, bool create, ushort fixedFileSize, byte[] initHeaderData);
        ICommand Open(string name, byte ext, bool create);
        ICommand Read(byte dataLength);
        ICommand ReadAbsolute(long address, byte dataLength);
        ICommand Status();
        ICommand Write(byte[] data, int index, int count);
        ICommand WriteAbsolute(long address, byte[] data, int index, int count);
        ICommand ExecuteSequenceBlock(ushort[] seqAddresses);
        ICommand ExecuteSequenceBlock(byte[] seqAddresses);
        ICommand ExecuteSequenceBlock(string fileName, byte ext, ushort[] seqAddresses);
        ICommand ExecuteSequenceBlock(string fileName, byte ext, byte[] seqAddresses);
        /// <summary>
        /// Returns ISaveSequenceBlockCommand rather than ICommand, so SyncNumber and
        /// ExecuteAfterSave can still be changed after the command is created.
        /// </summary>
        ISaveSequenceBlockCommand SaveSequenceBlock(byte syncNumber, bool executeAfterSave, ISequenceBlock[] blockData);
        ICommand Delete(byte ext);
        ICommand Delete(FileExtension ext);
        ICommand Delete(string name, byte ext);
        ICommand Delete(string name, FileExtension ext);
        ICommand Dir();
    }

    /// <summary>
    /// One block of command bytes to be saved in the terminal's sequence file.
    /// </summary>
    internal interface ISequenceBlock : ICommand
    {
    }

    /// <summary>
    /// Saves sequence blocks in the terminal.
    /// </summary>
    internal interface ISaveSequenceBlockCommand : ICommand
    {
        /// <summary>
        /// SaveSquenceBlock reads both values each time its RawData is built. For example, sync 5
        /// with ExecuteAfterSave set gives 27, 0xB8, 5, 1, followed by each block as its length
        /// byte and its bytes.
        /// </summary>
        byte SyncNumber { get; set; }
        bool ExecuteAfterSave { get; set; }
    }
}
