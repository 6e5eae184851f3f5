/*
 * Encodes file operations as escape byte sequences and passes each to the shared base builder's
 * SendSequence. Only SaveSequenceBlock differs: it creates a command object and reports it through
 * CommandCreated instead. Most sequences start with 27, 154 followed by a subcommand byte, while
 * the ExecuteSequenceBlock overloads start with 27, 185. File names travel as exactly four ASCII
 * bytes at indexes 3 to 6, and multi-byte numbers are written low byte first. The FileExtension
 * overloads cast the enum to a byte and produce the same bytes as the byte versions.
 */
using System;
using System.Text;
using GALVONIA.WelraNor.ProtocolLayer;
using GALVONIA.WelraNor.Serialization;
using GALVONIA.WelraNor.Utils;

namespace GALVONIA.WelraNor.OMCmdSequences.Classic.Files
{
    /// <summary>
    /// Implements the IFileCommands interface for building command instances
    /// </summary>
    internal class FileCommandBuilder : IFileCommands
    {
        private CommandBuilder _baseCmdBuilder;

        internal FileCommandBuilder(CommandBuilder baseCmdBuilder)
            : base()
        {
            _baseCmdBuilder = baseCmdBuilder;
        }

        protected void CommandCreated(ICommand cmd)
        {
            _baseCmdBuilder.CommandCreated(cmd);
        }

        protected ICommand SendSequence(byte[] data)
        {
            return _baseCmdBuilder.SendSequence(data);
        }
        #region IFileCommands Members

        /// <see cref="IFileCommands.Open(string,byte,bool,ushort,byte[])"/>
        public ICommand Open(string name, byte ext, bool create, ushort fixedFileSize, byte[] initHeaderData)
        {
            // There are twelve fixed bytes plus the optional header. A null header sends exactly
            // 12 bytes with a header length of 0.
            int cmdLength = 12;
            if (initHeaderData != null)
                cmdLength += initHeaderData.Length;

            byte[] data = new byte[cmdLength];
            data[0] = 27;
            data[1] = 154;
            data[2] = 4;
            // Exactly four bytes of the ASCII-encoded name are copied. Open does not test
            // name.Length, so longer names are cut to four bytes, and fewer than four bytes make
            // Buffer.BlockCopy throw ArgumentException.
            Buffer.BlockCopy(Encoding.ASCII.GetBytes(name), 0, data, 3, 4);
            data[7] = ext;
            // This form writes 3 or 2 for the create choice, whereas the short Open overload
            // writes 1 or 0.
            data[8] = (byte)(create ? 3 : 2);
            // fixedFileSize is written low byte first, so 1000 (0x03E8) gives 0xE8, 0x03.
            data[9] = (byte)(fixedFileSize & 0x00ff);
            data[10] = (byte)((fixedFileSize & 0xff00) >> 8);
            data[11] = (byte)(initHeaderData != null ? initHeaderData.Length : 0);
            if (initHeaderData != null)
                Buffer.BlockCopy(initHeaderData, 0, data, 12, initHeaderData.Length);

            return SendSequence(data);
        }

        /// <see cref="IFileCommands.Open(string,FileExtension,bool)"/>
        public ICommand Open(string name, FileExtension ext, bool create)
        {
            return this.Open(name, (byte)ext, create);
        }

        /// <see cref="IFileCommands.Open(string,FileExtension,bool,ushort,byte[])"/>
        public ICommand Open(string name, FileExtension ext, bool create, ushort fixedFileSize, byte[] initHeaderData)
        {
            return this.Open(name, (byte)ext, create, fixedFileSize, initHeaderData);
        }

        /// <see cref="IFileCommands.Open(string,byte,bool)"/>
        public ICommand Open(string name, byte ext, bool create)
        {
            // The short form has nine bytes and carries no size or header fields.
            byte[] data = new byte[9];
            data[0] = 27;
            data[1] = 154;
            data[2] = 4;
            Buffer.BlockCopy(Encoding.ASCII.GetBytes(name), 0, data, 3, 4);
            data[7] = ext;
            data[8] = (byte)(create ? 1 : 0);

            return SendSequence(data);
        }

        /// <see cref="IFileCommands.Read(byte)"/>
        public ICommand Read(byte dataLength)
        {
            // A byte cannot be negative, so this admits 1 to 128; 0 and 129 to 255 throw.
            if (dataLength > 128 || dataLength < 1)
                throw new ArgumentOutOfRangeException("The datalength for reading from a file must be between 1 and 128.");

            // The layout is 27, 154, subcommand 6, then the requested length.
            byte[] data = new byte[4] { 27, 154, 0x06, 0x00 };
            data[3] = dataLength;

            return SendSequence(data);
        }

        /// <see cref="IFileCommands.ReadAbsolute(long,byte)"/>
        public ICommand ReadAbsolute(long address, byte dataLength)
        {
            if (dataLength > 128 || dataLength < 1)
                throw new ArgumentOutOfRangeException("The datalength for reading from a file must be between 1 and 128.");

            byte[] data = new byte[8];
            data[0] = 27;
            data[1] = 154;
            data[2] = 0x08;
            // Only the low 32 bits of the address are sent, low byte first, so 0x12345 gives 0x45,
            // 0x23, 0x01, 0x00.
            data[3] = (byte)(address & 0x000000ff);
            data[4] = (byte)((address & 0x0000ff00) >> 8);
            data[5] = (byte)((address & 0x00ff0000) >> 16);
            data[6] = (byte)((address & 0xff000000) >> 24);
            data[7] = dataLength;

            return SendSequence(data);
        }

        /// <see cref="IFileCommands.Status"/>
        public ICommand Status()
        {
            // Status is the bare three-byte subcommand 9. Dir, below, is subcommand 3.
            return SendSequence(new byte[] { 27, 154, 9 });
        }

        /// <see cref="IFileCommands.Write(byte[],int,int)"/>
        public ICommand Write(byte[] data, int index, int count)
        {
            // An index equal to data.Length passes here but leaves count at 0, which the range
            // check below then rejects. A null data array throws NullReferenceException here.
            if (data.Length < index)
                throw new ArgumentOutOfRangeException("The the index must be below data.Length.");
            // A count that is too large is shortened to the bytes left. For example, length 10,
            // index 4 and count 20 send 6 bytes.
            if (data.Length < index + count)
                count = data.Length - index;

            if (count > 128 || count < 1)
                throw new ArgumentOutOfRangeException("The data length for writing to a file must be between 1 and 128.");

            // The layout is 27, 154, 5, count, then the payload, so the sequence has 4 + count
            // bytes.
            byte[] cmdData = new byte[4 + count];
            cmdData[0] = 27;
            cmdData[1] = 154;
            cmdData[2] = 0x05;
            cmdData[3] = (byte)(count);

            Buffer.BlockCopy(data, index, cmdData, 4, count);

            return SendSequence(cmdData);
        }

        /// <see cref="IFileCommands.WriteAbsolute(long,byte[],int,int)"/>
        public ICommand WriteAbsolute(long address, byte[] data, int index, int count)
        {
            if (data.Length < index)
                throw new ArgumentOutOfRangeException("The the index must be below data.Length.");
            if (data.Length < index + count)
                count = data.Length - index;

            if (count > 128 || count < 1)
                throw new ArgumentOutOfRangeException("The data length for writing to a file must be between 1 and 128.");

            // Clamping and limits are the same as in Write. This layout adds the 32-bit address at
            // indexes 3 to 6, moves count to index 7 and starts the payload at index 8.
            byte[] cmdData = new byte[8 + count];
            cmdData[0] = 27;
            cmdData[1] = 0x9A;
            cmdData[2] = 0x07;
            cmdData[3] = (byte)(address & 0x000000ff);
            cmdData[4] = (byte)((address & 0x0000ff00) >> 8);
            cmdData[5] = (byte)((address & 0x00ff0000) >> 16);
            cmdData[6] = (byte)((address & 0xff000000) >> 24);
            cmdData[7] = (byte)count;

            Buffer.BlockCopy(data, index, cmdData, 8, count);

            return SendSequence(cmdData);
        }

        /// <see cref="IFileCommands.ExecuteSequenceBlock(ushort[])"/>
        public ICommand ExecuteSequenceBlock(ushort[] seqAddresses)
        {
            // An empty array is allowed and sends only the three header bytes.
            if (seqAddresses.Length > 31)
                throw new ArgumentOutOfRangeException("The maximum address count for ExecuteSequenceBlock is 31.");

            byte[] data = new byte[3 + seqAddresses.Length * 2];
            data[0] = 27;
            data[1] = 185;
            // The third byte carries both the form and the count. Its ranges are 0-31 for one-byte
            // addresses, 32-63 for 16-bit addresses, 128-159 for one-byte addresses with a file
            // name, and 160-191 for 16-bit addresses with a file name. The limit of 31 keeps each
            // count inside its range, so three 16-bit addresses here give 35.
            data[2] = (byte)(32 + seqAddresses.Length);
            for (int i = 0; i < seqAddresses.Length; i++)
            {
                // Each address is written low byte first, so 0x1234 becomes 0x34, 0x12.
                data[3 + i * 2] = (byte)((seqAddresses[i] & 0x00ff));
                data[4 + i * 2] = (byte)((seqAddresses[i] & 0xff00) >> 8);
            }

            return SendSequence(data);
        }

        /// <see cref="IFileCommands.ExecuteSequenceBlock(byte[])"/>
        public ICommand ExecuteSequenceBlock(byte[] seqAddresses)
        {
            if (seqAddresses.Length > 31)
                throw new ArgumentOutOfRangeException("The maximum byte address count for ExecuteSequenceBlock is 31.");

            byte[] data = new byte[3 + seqAddresses.Length];
            data[0] = 27;
            data[1] = 185;
            // A plain count in 0 to 31 marks one-byte addresses without a file name.
            data[2] = (byte)seqAddresses.Length;
            for (int i = 0; i < seqAddresses.Length; i++)
            {
                data[3 + i] = (byte)((seqAddresses[i]));
            }

            return SendSequence(data);
        }

        /// <see cref="IFileCommands.ExecuteSequenceBlock(string,byte,ushort[])"/>
        public ICommand ExecuteSequenceBlock(string fileName, byte ext, ushort[] seqAddresses)
        {
            // Both checks run before any bytes are built or copied.
            if (seqAddresses.Length > 31)
                throw new ArgumentOutOfRangeException("The maximum address count for ExecuteSequenceBlock is 31.");
            if (!(fileName.Length == 4))
                throw new ArgumentOutOfRangeException("Filenames MUST always be 4 digits long!");

            // There are eight header bytes, because the name and extension fill indexes 3 to 7.
            // The addresses follow from index 8, two bytes each.
            byte[] data = new byte[8 + seqAddresses.Length * 2];
            data[0] = 27;
            data[1] = 185;
            // 160 + count marks 16-bit addresses with a file name, so three addresses give 163.
            data[2] = (byte)(160 + seqAddresses.Length);
            Buffer.BlockCopy(Encoding.ASCII.GetBytes(fileName), 0, data, 3, 4);
            data[7] = ext;
            for (int i = 0; i < seqAddresses.Length; i++)
            {
                data[8 + i * 2] = (byte)((seqAddresses[i] & 0x00ff));
                data[9 + i * 2] = (byte)((seqAddresses[i] & 0xff00) >> 8);
            }

            return SendSequence(data);
        }

        /// <see cref="IFileCommands.ExecuteSequenceBlock(string,byte,byte[])"/>
        public ICommand ExecuteSequenceBlock(string fileName, byte ext, byte[] seqAddresses)
        {
            if (seqAddresses.Length > 31)
                throw new ArgumentOutOfRangeException("The maximum byte address count for ExecuteSequenceBlock is 31.");
            if (!(fileName.Length == 4))
                throw new ArgumentOutOfRangeException("Filenames MUST always be 4 digits long!");

            byte[] data = new byte[8 + seqAddresses.Length];
            data[0] = 27;
            data[1] = 185;
            // 128 + count marks one-byte addresses with a file name.
            data[2] = (byte)(128 + seqAddresses.Length);
            Buffer.BlockCopy(Encoding.ASCII.GetBytes(fileName), 0, data, 3, 4);
            data[7] = ext;
            for (int i = 0; i < seqAddresses.Length; i++)
            {
                data[8 + i] = (byte)((seqAddresses[i]));
            }
            
            return SendSequence(data);
        }

        /// <see cref="IFileCommands.SaveSequenceBlock(byte,bool,ISequenceBlock[])"/>
        public ISaveSequenceBlockCommand SaveSequenceBlock(byte syncNumber, bool executeAfterSave, ISequenceBlock[] blockData)
        {
            // A command object is built from the block data instead of raw bytes. The sync number
            // and execute flag are set before it is reported through CommandCreated.
            ISaveSequenceBlockCommand cmd = new SaveSquenceBlock(blockData);
            cmd.SyncNumber = syncNumber;
            cmd.ExecuteAfterSave = executeAfterSave;
            this.CommandCreated(cmd);
            return cmd;
        }

        /// <see cref="IFileCommands.Delete(byte)"/>
        public ICommand Delete(byte ext)
        {
            // Subcommand 1 carries only the extension.
            byte[] data = new byte[] { 27, 0x9A, 0x01, 0x00 };
            data[3] = ext;
            return SendSequence(data);
        }

        /// <see cref="IFileCommands.Delete(FileExtension)"/>
        public ICommand Delete(FileExtension ext)
        {
            byte[] data = new byte[] { 27, 0x9A, 0x01, 0x00 };
            data[3] = (byte)ext;
            return SendSequence(data);
        }

        /// <see cref="IFileCommands.Delete(string,byte)"/>
        public ICommand Delete(string name, byte ext)
        {
            // Subcommand 2 puts the extension at index 7 and the name at indexes 3 to 6. The name
            // length is checked before copying.
            byte[] data = new byte[] { 27, 0x9A, 0x02, 0x00, 0x00, 0x00, 0x00, 0x00 };
            data[7] = ext;
            if (name.Length != 4)
                throw new ArgumentOutOfRangeException("Filenames MUST always be 4 digits long!");
            Buffer.BlockCopy(Encoding.ASCII.GetBytes(name), 0, data, 3, 4);

            return SendSequence(data);
        }

        /// <see cref="IFileCommands.Delete(string,FileExtension)"/>
        public ICommand Delete(string name, FileExtension ext)
        {
            return this.Delete(name, (byte)ext);
        }

        /// <see cref="IFileCommands.Dir"/>
        public ICommand Dir()
        {
            return SendSequence(new byte[] { 27, 154, 3 });
        }

        #endregion
    }
}
