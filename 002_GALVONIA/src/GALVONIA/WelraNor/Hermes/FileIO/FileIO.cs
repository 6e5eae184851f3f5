using System;
using System.Collections.Generic;
using GALVONIA.WelraNor.Hermes.Commands;
using GALVONIA.WelraNor.Hermes.Forms;
using GALVONIA.WelraNor.ProtocolLayer;

namespace GALVONIA.WelraNor.Hermes.FileIO
{
    class CheckSumReceivedEventArgs : EventArgs
    {
        string path;
        int checkSum;
        internal CheckSumReceivedEventArgs(string path, int checkSum)
        {
            this.path = path;
            this.checkSum = checkSum;
        }

        public string Path
        {
            get { return path; }
        }

        public int CheckSum
        {
            get { return checkSum; }
        }
    }

    /// <summary>
    /// This service can be used to access the file system of a  device. 
    /// </summary>
    /// <remarks>
    /// Be careful when handling the file system of a device because the methods on this interface might have 
    /// unexpected consequenses. All paths used are hardcoded within the device, do not use FileNames or Paths
    /// for that purpose that you get by calling i.e. GetDirectoryEntries, because that's not supported by older
    /// devices.
    /// Note the device only support the Unix notation of paths, that is, '/' is used as directory seperator.
    /// Also note that the FileIO Client_Interface does not currently support reopening or truncating files.<br/><br/>
    /// 
    /// But FileIO still offers powerful methods that allow changing files on the device, for example while a user interface
    /// is running on the device. If you i.e. change a config file using this service the device will not notice that.
    /// If you did change the RES_FILE or DATA_FILE also use ReStartGUI to start the updated applications.
    /// </remarks>
    class FileIOService : ServiceBase, IFileIO
    {
        /// <summary>
        /// File id 0 is kept for service-wide commands, so the array has MAX_OPEN_FILES + 1 slots
        /// and ids run from 1 to 7.
        /// </summary>
        internal const int MAX_OPEN_FILES = 7;
        internal const string RES_CHKSUM_PATH = "res";
        internal const string DATA_CHKSUM_PATH = "data";
        internal const string SPECIAL_PATH_FOR_STATUS = "/config/status";
        File[] _files = new File[MAX_OPEN_FILES + 1];

        public event EventHandler<CheckSumReceivedEventArgs> CheckSumReceived;

        /// <internal />
        public FileIOService(IHermesDevice target)
            : base(target, HermesService.FILE_IO)
        {
            base.ReceivedCommandBlock += new EventHandler<ReceivedCommandBlockEventArgs>(FileIO_ReceivedCommandBlock);
        }

        /// <summary>
        /// Return the checksum of a file on the device. Note that results are not retunred instantly.
        /// Watch the CheckSumReceived event to get a return.
        /// </summary>
        /// <param name="path">Either a File(-Path) or a Path of a folder.</param>
        public void GetCheckSum(string path)
        {
            // The device accepts only '/' as directory separator.
            path = path.Replace('\\', '/');

            List<byte> data = new List<byte>();
            data.Add((byte)HermesFileIOCommand.GetCheckSum);
            CommandBlock.AddPath(data, path);
            this.AddCommand(data);
        }

        /// <summary>
        /// Open a file on the device. Currently no arbitrary open mode is supported.
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="openFileMode"></param>
        /// <returns></returns>
        internal File OpenFile(string filePath, byte openFileMode)
        {
            //Search for an free file id.
            int id = -1;
            // Search starts at 1 because id 0 addresses the service, not a file.
            for (int i = 1; i < _files.Length; i++)
            {
                if (_files[i] == null)
                {
                    id = i;
                    break;
                }
            }
            // The message reports the array length, 8, while only 7 ids can be opened.
            if(id == -1) throw new Exception("You can only open a maximum of " + _files.Length + " files at a time.");

            filePath = filePath.Replace('\\', '/');

            List<byte> data = new List<byte>();
            data.Add((byte)HermesFileIOCommand.OpenFile);
            // The file id goes into the command as a short; the device answers for this file using
            // that id as block ID.
            CommandBlock.AddShort((ushort)id, data);
            CommandBlock.AddPath(data, filePath);
            data.Add(openFileMode);
            this.AddCommand(data);

            // Store the new File object for further reference within the array.
            _files[id] = new File(this, id, filePath, openFileMode);

            return _files[id];
        }

        internal void RemoveFile(int fileId)
        {
            if (_files[fileId] == null) throw new ArgumentException("Trying to remove file with id " + fileId + " which is not open!");
            _files[fileId] = null;
        }

        void FileIO_ReceivedCommandBlock(object sender, ReceivedCommandBlockEventArgs e)
        {
            // All file io services have the service id 0
            if (e.Block.ID == 0)
            {
                byte[] data = e.Block.Commands.RawData;
                switch (data[0])
                {
                    // Reply layout: command byte, path text from offset 1, then an unsigned
                    // checksum; it is cast to int, so values above int.MaxValue come through
                    // negative.
                    case (byte)HermesFileIOEvent.CheckSum:
                        if (CheckSumReceived != null)
                        {
                            int index = 1;
                            string path = CommandBlock.GetText(data, 1, out index);
                            uint checkSum = CommandBlock.GetUInt(data, ref index);
                            this.CheckSumReceived(this, new CheckSumReceivedEventArgs(path, (int)checkSum));
                        }
                        break;
                    default :
                        Console.WriteLine("Unhandled command " + data[0].ToString("X") + " received in the FileIO Service");
                        break;
                }
            }
            else
            {
                // Hand the command block over to the target file, if it was not a global answer.
                if (e.Block.ID < 0 || e.Block.ID >= _files.Length || _files[e.Block.ID] == null)
                    Console.WriteLine("A telegram for the nonexistent FileIO subsystem with ID " + e.Block.ID + " have been received.");
                else
                    ((File)_files[e.Block.ID]).FileIOFile_ReceivedCommandBlock(e.Block);
            }
        }
    }

    struct DirectoryEntry
    {
        public string Name;
        public DirEntryType Type;
        /// <summary>
        /// This is the size of a file
        /// </summary>
        public int Size;
        public int CheckSum;
        public DirEntryAccessRights OwnerRights;

        public DirectoryEntry(string name, DirEntryType type)
        {
            this.Name = name;
            this.Type = type;
            this.Size = 0;
            this.CheckSum = 0;
            this.OwnerRights = DirEntryAccessRights.None;
        }
    }

    struct StatusEntry
    {
        public string Key;
        public string Value;

        public StatusEntry(string key, string value)
        {
            this.Key = key;
            this.Value = value;
        }
    }

}
