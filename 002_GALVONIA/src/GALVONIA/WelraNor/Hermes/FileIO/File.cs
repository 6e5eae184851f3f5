using System;
using System.Collections.Generic;
using GALVONIA.WelraNor.ProtocolLayer;
using GALVONIA.WelraNor.Hermes.Commands;
using GALVONIA.WelraNor.Hermes.Forms;
using GALVONIA.WelraNor.Devices;
using GALVONIA.WelraNor.Hermes;
using GALVONIA.WelraNor.Devices.Hermes;
using NLog;

namespace GALVONIA.WelraNor.Hermes.FileIO
{
    /// <summary>
    /// A file handle on the device, opened through one of the static factories. Identity, ordering
    /// and hashing follow the file id, and a handle must be closed once so its id is released in
    /// the FileIO service.
    /// </summary>
    class File : IComparable, IDisposable
    {
        private static Logger _logger = LogManager.GetLogger("GALVONIA.WelraNor.Hermes.File");
        
        #region Public Structures
        public abstract class FileIOSucceededEventArgs : EventArgs
        {
            int id = -1;
            FileIOAction readAction = FileIOAction.ReadFile;

            public FileIOSucceededEventArgs(int id, FileIOAction readAction)
            {
                this.id = id;
                this.readAction = readAction;
            }

            public int FileID
            {
                get { return this.id; }
            }

            public FileIOAction ReadAction
            {
                get { return this.readAction; }
            }
        }
        public class ReadSucceededEventArgs : FileIOSucceededEventArgs
        {            
            List<byte> data;

            internal ReadSucceededEventArgs(int id, byte[] data, int startInd, int length)
                : base(id, FileIOAction.ReadFile)
            {
                this.data = new List<byte>();
                for (int i = startInd; i < startInd + length; i++)
                    this.data.Add(data[i]);
            }

            public List<byte> Data
            {
                get { return this.data; }
            }
        }
        public class LsDirSucceededEventArgs : FileIOSucceededEventArgs
        {
            int _indFirstNewEntry = 0;
            int _expectedNrOfEntries = 0;
            List<DirectoryEntry> _directoryEntries = null;

            public LsDirSucceededEventArgs(int id, int indFirstNewEntry, int expectedNrOfEntries,
                List<DirectoryEntry> directoryEntries)
                : base(id, FileIOAction.GetStatus)
            {
                _indFirstNewEntry = indFirstNewEntry;
                _expectedNrOfEntries = expectedNrOfEntries;
                _directoryEntries = directoryEntries;
            }

            /// <summary>
            /// Holds the index of the first directory entry, which has not been read in
            /// the previous request. If not all directory nodes have been read in a
            /// previous request,this index is used to determined from where to start
            /// the parse of the incomming directory nodes.
            /// </summary>
            public int IndFirstNewEntry
            {
                get { return _indFirstNewEntry; }
            }

            /// <summary>
            /// Holds the size of the directory, i.e. the number of the directory entries
            /// it contains.
            /// </summary>
            public int ExpectedNrOfEntries
            {
                get { return this._expectedNrOfEntries; }
            }

            /// <summary>
            /// The final list of directory entries
            /// </summary>
            public List<DirectoryEntry> DirectoryEntries
            {
                get { return this._directoryEntries; }
            }
        }
        public class GetStatusSucceededEventArgs : FileIOSucceededEventArgs
        {
            int _indFirstNewEntry = 0;
            int _expectedNrOfEntries = 0;
            List<StatusEntry> _statusEntries = null;

            public GetStatusSucceededEventArgs(int id, int indFirstNewEntry, int expectedNrOfEntries,
                List<StatusEntry> statusEntries)
                : base(id, FileIOAction.GetStatus)
            {
                _indFirstNewEntry = indFirstNewEntry;
                _expectedNrOfEntries = expectedNrOfEntries;
                _statusEntries = statusEntries;
            }

            /// <summary>
            /// Holds the index of the first directory entry, which has not been read in
            /// the previous request. If not all directory nodes have been read in a
            /// previous request,this index is used to determined from where to start
            /// the parse of the incomming directory nodes.
            /// </summary>
            public int IndFirstNewEntry
            {
                get { return _indFirstNewEntry; }
            }

            /// <summary>
            /// Holds the size of the directory, i.e. the number of the directory entries
            /// it contains.
            /// </summary>
            public int ExpectedNrOfEntries
            {
                get { return this._expectedNrOfEntries; }
            }

            /// <summary>
            /// The final list of directory entries
            /// </summary>
            public List<StatusEntry> StatusEntries
            {
                get { return this._statusEntries; }
            }
        }        
        #endregion //Public Structures

        /// <summary>
        /// Holds the command byte of a received data telegram.
        /// </summary>
        private const byte DATA_RECEIVED = 33;

        // variables
        /// <summary>
        /// Holds the id of this file, which has to be used for commands
        /// handling this file.
        /// </summary>
        private int _fileId = 0;
        /// <summary>
        /// Holds the file path of the current file
        /// </summary>
        private String _filePath = String.Empty;
        /// <summary>
        /// Holds a reference to the FileIOService used to
        /// create the current FileIOFile.
        /// </summary>
        private FileIOService _fileIO = null;
        /// <summary>
        /// Holds the open mode with which the file has been opened.
        /// </summary>
        private Byte _openMode = (Byte)OpenFileMode.Read;        
        /// <summary>
        /// Holds a flag, indicating if the file has been opened or not
        /// </summary>
        private Boolean _opened = false;


        /// <summary>
        /// Holds the action, which has been request to be performed on this file.
        /// Can then be used to destinguish between different received callbacks.
        /// </summary>
        private FileIOAction requestedAction = FileIOAction.ReadFile;

        /// <summary>
        /// Holds the list of directory entries in this files if this file
        /// has been opened as a directory
        /// </summary>
        private List<DirectoryEntry> _directoryEntries = null;

        /// <summary>
        /// Holds the list of status entries in this file if this file
        /// has been opened for reading the status
        /// </summary>
        private List<StatusEntry> _statusEntries = null;

        /// <summary>
        /// Holds the number of expected directory entries of this directory
        /// If the device has not sent the number of entries according
        /// to this variable, a new CmdGetFileNextData has to be send
        /// </summary>
        private Int32 _expectedNrOfEntries = 0;

        /// <summary>
        /// Holds the data, which could not be parsed during the listing of a
        /// directory. This data will be set in front of the received data
        /// in the next received callback events called after sending a
        /// CmdGetFileNextData command
        /// </summary>
        private List<Byte> _restData = null;

        /// <summary>
        /// Holds the minimum length of a DirectoryEntry in order to parse all
        /// informations except the name of the file/ folder.
        /// </summary>
        private Int32 _fixDirEntryLength = 0;

        // constructor
        internal File(IFileIO target, int fileId, String filePath, byte openMode)
        {
            Init(target, fileId, filePath, openMode);		
        }

        #region Public Methods

        /// <summary>
        /// Sends a seek command to the already opened file.
        /// The offset type lets you decide, whether the filepointer
        /// should be set in relation to the begin of the file, the current postion in
        /// the file or the end of the file.
        /// </summary>
        /// <param name="offsetType">The type of the offset</param>
        /// <param name="offset">the offset</param>
        public void Seek(SeekOffsetType offsetType, int offset)
        {
            if (requestedAction != FileIOAction.ReadFile)
                throw new InvalidOperationException("Seek is allowed only when reading a file!");

            // The offset goes out as an Int32 followed by the offset type byte, and only offsets
            // of zero or more are accepted.
            if (offset < 0)
                throw new ArgumentOutOfRangeException("Seek: offset must be a positive integer!");

            List<byte> arr = new List<byte>();
            arr.Add((byte)HermesFileIOCommand.Seek);
            CommandBlock.AddInt32(offset, arr);
            arr.Add((byte)offsetType);

            AddCommand(arr);
        }

        /// <summary>
        /// Sends a read command to the already opened file
        /// </summary>
        /// <param name="length">The number of read bytes</param>
        public void Read(int length)
        {
            if (requestedAction == FileIOAction.ReadFile)
            {
                // This check tests the read-only flag bit only while a plain file is read.
                // Listings and status reads skip it.
                if ((_openMode & (byte)OpenFileMode.Read) == 0)
                    throw new NotSupportedException("This file have only be opened for read access.");
            }

            List<byte> arr = new List<byte>();
            // A single read request is capped at 229 bytes, and length is sent as an unsigned
            // short.
            if (length > 229)
                throw new InvalidOperationException("Can not read more than 229 bytes");

            arr.Add((byte)HermesFileIOCommand.Read);
            CommandBlock.AddShort((ushort)length, arr);

            AddCommand(arr);
        }

        /// <summary>
        /// Sends the data to the currently selected device according to the input
        /// parameters.
        /// </summary>
        /// <param name="writeData">The data, which should be written to the
        /// file</param>
        /// <param name="offset">The offset from which the data should be written</param>
        /// <param name="count">The nr of bytes, which should be written from the
        /// offset</param>
        public void Write(byte[] writeData, int offset, int count)
        {
            if (requestedAction != FileIOAction.ReadFile)
                throw new InvalidOperationException("Seek is allowed only in a file!");

            List<byte> myData = new List<byte>();

            for (int i = offset; i < offset + count; i++)
            {
                myData.Add(writeData[i]);
            }

            // the count passed to the write, can destract from FILEIO_MAX_WRITE_DATA
            this.Write(myData);
        }

        /// <summary>
        /// Sends the data to the currently selected device according to the input
        /// parameters.
        /// </summary>
        /// <param name="writeData">The data, which should be written to the file</param>
        public void Write(List<byte> writeData)
        {
            //check that we are actually reading a file
            if (requestedAction != FileIOAction.ReadFile)
                throw new InvalidOperationException("Seek is allowed only in a file!");

            // Write requires any mode other than exactly OpenFileMode.Read.
            if (this._openMode == (byte)OpenFileMode.Read)
                throw new NotSupportedException("This file has not been opened for write access.");

            int currentOffset = 0;
            int leftWriteCount = 0;

            // Data is split into chunks of up to 230 bytes, each sent as its own WRITE command
            // with a one-byte length. For example, 500 bytes become chunks of 230, 230 and 40.
            while (currentOffset < writeData.Count)
            {
                leftWriteCount = writeData.Count - currentOffset;
                if (leftWriteCount > 230)
                    leftWriteCount = 230;

                byte[] arr = new byte[leftWriteCount + 2];
                arr[0] = (byte)HermesFileIOCommand.Write;
                arr[1] = (byte)leftWriteCount;

                // copy data
                writeData.CopyTo(currentOffset, arr, 2, leftWriteCount);

                AddCommand(arr);

                currentOffset += leftWriteCount;
            }
        }


        /// <summary>
        /// Closes the currently opened file (includes also opended directories and
        /// status fields), using the CmdCloseFile command.
        /// </summary>
        public void Close()
        {
            // Closing twice throws, whereas Dispose on a closed file does nothing.
            if (!_opened)
                throw new System.InvalidOperationException("Trying to close closed file");

            this.Dispose();
        }
        #endregion //Public Mehtods

        #region Public Properties
        internal int FileId
        {
            get { return this._fileId; }
        }
        #endregion //Public Properties

        #region private and internal Methode

        private void AddCommand(IList<byte> data)
        {            
            this._fileIO.Device.Commands.AddCMDBlock((int)HermesService.FILE_IO, this._fileId,
                ProtocolFactory.CreateCommand(data));            
        }
        /// <summary>
        /// Initialise this file
        /// </summary>
        /// <param name="fileIO">The FileIO service this file belongs to</param>
        /// <param name="fileId">Holds the file Id of this FileIO instance</param>
        /// <param name="filePath">The path of the the file which should be opened</param>
        /// <param name="openMode">The open mode of this file</param>
        private void Init(IFileIO fileIO, int fileId, String filePath, byte openMode)
        {
            // Ids run from 1 to MAX_OPEN_FILES. Zero and anything higher are rejected before
            // any state is set.
            if (fileId < 1 || fileId > FileIOService.MAX_OPEN_FILES)
                throw new ArgumentOutOfRangeException("fileId", "Must be between 1 and " + FileIOService.MAX_OPEN_FILES.ToString());
            // The cast requires the given IFileIO to be a FileIOService, because AddCommand and
            // RemoveFile go through it.
            _fileIO = (FileIOService)fileIO;
            _fileId = fileId;
            _filePath = filePath;
            _openMode = openMode;
            // A file counts as open from construction on. Close and Dispose rely on this flag so
            // that CLOSE is sent only once.
            _opened = true;
        }

        private void ReceivedDirectoryEntries(byte[] data, int indStart, int length)
        {
            List<Byte> readData = new List<byte>();
            if (_directoryEntries == null)
            {
                _directoryEntries = new List<DirectoryEntry>();
                _restData = new List<byte>();

                // The fixed part is the one type byte, plus 4 for size (LID), 4 for checksum (CRC)
                // and 1 for rights (META). With all three flags set that makes 10 bytes after the
                // name.
                _fixDirEntryLength = 1; // add for encoding
                if ((_openMode & (byte)LsDirMode.ListSize) != 0)
                    _fixDirEntryLength += 4;
                if ((_openMode & (byte)LsDirMode.ListCheckSum) != 0)
                    _fixDirEntryLength += 4;
                if ((_openMode & (byte)LsDirMode.ListOwnerRights) != 0)
                    _fixDirEntryLength += 1;

                // Only the first telegram of a listing starts with the entry count, so the count
                // is read and skipped once, while _directoryEntries is still null.
                this._expectedNrOfEntries = (Int32)data[indStart++];
                length--;
            }
            else
            {
                // The leftover from the previous telegram goes first so that a split entry is
                // joined back together before parsing resumes.
                readData.AddRange(_restData);
                _restData.Clear();
            }

            // add all new data
            for (int i = indStart; i < (indStart + length); i++)
            {
                readData.Add(data[i]);
            }

            // Listeners get the whole accumulated list. Only the entries from this index onward
            // are new in this telegram.
            int indFirstNewEntry = _directoryEntries.Count;
            int ind = 0;
            // Entries arrive spread over several telegrams. The loop parses only whole entries and
            // keeps any trailing fragment in _restData, which is put in front of the next
            // telegram's data.
            while (true)
            {
                // not enough data for one entry in the directory
                if ((ind >= readData.Count) ||
                    ((ind + readData[ind] + _fixDirEntryLength) >= readData.Count))
                {
                    // backup the remaining data
                    for (int i = ind; i < readData.Count; i++)
                    {
                        this._restData.Add(readData[i]);
                    }

                    // ready with parsing
                    break;
                }

                // get name.
                DirectoryEntry entry =
                    new DirectoryEntry(CommandBlock.GetText(readData, ind, out ind), 
                        (DirEntryType)readData[ind++]);

                // get all optional information
                if ((this._openMode & (byte)LsDirMode.ListSize) != 0)
                    entry.Size = CommandBlock.GetInt32(readData, ref ind);

                if ((this._openMode & (byte)LsDirMode.ListCheckSum) != 0)
                    entry.CheckSum = CommandBlock.GetInt32(readData, ref ind);

                if ((this._openMode & (byte)LsDirMode.ListOwnerRights) != 0)
                    entry.OwnerRights = (DirEntryAccessRights)readData[ind++];

                _directoryEntries.Add(entry);
            }

            // This is raised even when no full entry was parsed, so listeners must compare the
            // list count with ExpectedNrOfEntries to decide whether to request more data.
            ReadSucceeded(this, new LsDirSucceededEventArgs(this._fileId, indFirstNewEntry, this._expectedNrOfEntries,
                this._directoryEntries));
        }

        private void ReceivedStatusEntries(byte[] data, int indStart, int length)
        {
            List<Byte> readData = new List<byte>();
            if (_statusEntries == null)
            {
                _statusEntries = new List<StatusEntry>();
                _restData = new List<byte>();
                // The entry count prefixes only the first status telegram, so it is consumed once.
                _expectedNrOfEntries = (Int32)data[indStart++];
                length--;
            }
            else
            {
                readData.AddRange(_restData);
                _restData.Clear();
            }

            // read in all new data
            for (int i = indStart; i < (indStart + length); i++)
            {
                readData.Add(data[i]);
            }

            int indFirstNewEntry = _statusEntries.Count;
            int ind = 0;
            while (true)
            {
                // not enough data for one entry in the directory
                if ((ind >= readData.Count) || ((ind + readData[ind]) >= readData.Count) ||
                    ((ind + readData[ind] + 1) >= readData.Count) ||
                    ((ind + readData[ind] + 1 + readData[ind + readData[ind] + 1]) >= readData.Count))
                {
                    // backup the remaining data
                    for (int i = ind; i < readData.Count; i++)
                    {
                        this._restData.Add(readData[i]);
                    }

                    // ready with parsing
                    break;
                }

                // get name.
                string name = CommandBlock.GetText(readData, ind, out ind);
                string status = CommandBlock.GetText(readData, ind, out ind);

                StatusEntry newStatus = new StatusEntry(name, status);
                _statusEntries.Add(newStatus);
            }

            ReadSucceeded(this, new GetStatusSucceededEventArgs(this._fileId, indFirstNewEntry, this._expectedNrOfEntries,
                this._statusEntries));
        }

        #endregion //Private Methods

        #region IFileIOFile

        /// <summary>
        /// Occurs when data for this file has been received
        /// </summary>
        internal event EventHandler<FileIOSucceededEventArgs> ReadSucceeded;

        /// <summary>
        /// Parse the received output until the whole input buffer has been parsed
        /// by calling ParseHelper
        /// </summary>
        /// <param name="data">The received data which should be parsed</param>        
        internal void FileIOFile_ReceivedCommandBlock(ICommandBlock block)
        {
            // is the received data from my FileIO file
            if (block.ID == this.FileId)
            {
                byte[] arr = block.Commands.RawData;

                // arr[2] holds the payload length and the payload starts at index 3. If no one is
                // subscribed, the payload is dropped and directory or status parsing never runs.
                if (arr[0] == DATA_RECEIVED)
                {
                    if (ReadSucceeded != null)
                    {
                        int dataLength = arr[2];

                        // requestedAction is set by the factory that opened the file, and it
                        // decides how the same data telegram is interpreted.
                        switch (this.requestedAction)
                        {
                            case FileIOAction.ReadFile:
                                ReadSucceeded(this, new ReadSucceededEventArgs(_fileId, arr, 3, dataLength));
                                break;

                            case FileIOAction.ListDirectory:
                                ReceivedDirectoryEntries(arr, 3, dataLength);
                                break;

                            case FileIOAction.GetStatus:
                                ReceivedStatusEntries(arr, 3, dataLength);
                                break;

                        }
                    }
                }
                else
                {
                    Console.WriteLine("Unhandled command " + arr[0].ToString("X") +
                        " received in the FileIO Service");
                }
            }
            else
            {
                Console.WriteLine("File " + this._fileId.ToString() +
                    " received telegram for id " + block.ID.ToString());
            }
        }
        #endregion  //IFileIOFile

        #region static
        /// <summary>
        /// Opens a file on the hermes device.
        /// </summary>
        /// <param name="device">The hermes device me target for the file
        /// operation</param>
        /// <param name="filePath">The path of the file, which should be opened</param>
        /// <param name="openMode">The mode in which the file should be opened</param>
        /// <returns></returns>
        public static File Open(IHermesDevice device, String filePath, OpenFileMode openMode)
        {
            FileIOService service = ((HermesDevice)device).FileIO as FileIOService;
            if (service == null)
                throw new NotSupportedException("The current device (" + device.ToString() +
                    ") does not support direct file access.");

            File newFile = service.OpenFile(filePath, (byte)openMode);
            newFile.requestedAction = FileIOAction.ReadFile;
            return newFile;
        }

        /// <summary>
        /// Lists a directory on the hermes device.
        /// </summary>
        /// <param name="device">The hermes device me target for the file
        /// operation</param>
        /// <param name="dirPath">The path to the directory, which
        /// should be listed.</param>
        /// <returns></returns>
        public static File LsDir(IHermesDevice device, String dirPath, LsDirMode lsDirMode)
        {
            FileIOService service = ((HermesDevice)device).FileIO as FileIOService;
            if (service == null)
                throw new NotSupportedException("The current device (" + device.ToString() +
                    ") does not support direct file access.");

            File newFile = service.OpenFile(dirPath, (byte)lsDirMode);
            newFile.requestedAction = FileIOAction.ListDirectory;
            return newFile;
        }

        /// <summary>
        /// Receives the status of the hermes device.
        /// You will just receive those status entries, which are requested at the point in
        /// time of calling this method.
        /// </summary>
        /// <param name="device">The hermes device me target for the file
        /// operation</param>
        /// <returns></returns>
        public static File GetStatus(IHermesDevice device)
        {
            FileIOService service = ((HermesDevice)device).FileIO as FileIOService;
            if (service == null)
                throw new NotSupportedException("The current device (" + device.ToString() +
                    ") does not support direct file access.");

            // Status is read as the device file at this fixed path, opened with mode 0.
            File newFile = service.OpenFile("/config/status", 0);
            newFile.requestedAction = FileIOAction.GetStatus;
            return newFile;
        }

        #endregion

        #region IComparable methods
        /// <summary>
        /// Compares the current file objects to either an FileIOFile or an Int16.
        /// </summary>
        /// <param name="obj">The file or id for comparison</param>
        /// <returns>0 if they are the same,
        /// -1 if they are less than or 1 if they are greater than</returns>
        public int CompareTo(object obj)
        {
            // An Int16 can be compared directly against the file id, so lookups by raw id work.
            // Any other type throws.
            int idObj = 0;
            File file = obj as File;
            if (file != null)
                idObj = file._fileId;
            else if (obj is Int16)
                idObj = (Int16)obj;
            else
                throw new ArgumentException("Can compare FileIOFile only to FileIOFile or Int16!");

            return this._fileId.CompareTo(idObj);

        }
        #endregion //IComparable methods

        #region overriden methods
        /// <summary>
        /// Compares to objects. For comparison you can use either an other
        /// FileIOFile or an Int16
        /// </summary>
        /// <param name="obj">The other object for comparison</param>
        /// <returns>True if both objects are the same, otherweise false</returns>
        public override bool Equals(object obj)
        {
            File file = obj as File;
            // Equality also needs the same path (case-insensitive in the current culture) and the
            // same mode. Hashing uses the id only, which stays consistent with this.
            return ((file != null) && (file._fileId == _fileId) &&
                (String.Compare(file._filePath, _filePath, StringComparison.CurrentCultureIgnoreCase) == 0) &&
                (file._openMode == _openMode));
        }

        /// <summary>
        /// Creates a hash value from this object to use it for storing this object in
        /// different hash objects.
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            return this._fileId.GetHashCode();
        }

        public override string ToString()
        {
            return this._fileId.ToString() + " " + this._filePath;
        }
        #endregion //overriden methods

        #region IDisposable
        /// <summary>
        /// The finalizer only logs a handle that was never closed. It sends nothing to the device.
        /// </summary>
        ~File()
        {
            if (_opened)
            {
                _logger.Warn("~File - File with id {0:X4} and path \"{1}\" has not been closed", _fileId, _filePath);
            }
        }

        /// <summary>
        /// This sends CLOSE, releases the id in the service and suppresses the finalizer. Later
        /// calls only suppress the finalizer again.
        /// </summary>
        void Dispose()
        {
            if (this._opened)
            {
                // send close command to the file IO service			
                List<byte> arr = new List<byte>();
                arr.Add((byte)HermesFileIOCommand.CloseFile);

                AddCommand(arr);

                _fileIO.RemoveFile(this._fileId);

                _opened = false;
            }

            GC.SuppressFinalize(this);
        }
        #endregion //IDispoable

        #region IDisposable Members

        void IDisposable.Dispose()
        {
            this.Dispose();
        }

        #endregion
    }
}
