/*
 * Uploads a firmware archive to a Hermes device chunk by chunk, each step triggered by a
 * diagnostic echo reply. start empties the target file on the device and sends a first ping. Every
 * reply whose second byte is not 0xff makes nextChunk append the next block and ping again, with
 * the progress percent in the first byte. A short read sends a 0xff ping, and its reply finishes
 * the maintenance download, optionally restarts the device and returns it to normal status. The
 * nested HermesFWVersion unpacks the archive to learn its version and compares it with a device's
 * version.
 */
using System;
using GALVONIA.WelraNor.Devices;
using GALVONIA.WelraNor.Devices.Hermes;
using GALVONIA.WelraNor.Hermes;
using GALVONIA.WelraNor.Hermes.Diagnostics;
using GALVONIA.WelraNor.Hermes.FileIO;
using System.IO;

namespace EldaTor
{
    class HermesFWUploader
    {
        /// <summary>
        /// nextChunk allocates its buffer from this value every time, so a change applies from the
        /// next chunk on.
        /// </summary>
        public int ChunkSize { get { return this._chunkSize; } set { this._chunkSize = value; } }

        /// <summary>
        /// When true, the finishing reply also restarts the device through a newly created
        /// maintenance service.
        /// </summary>
        public bool rebootDeviceAfterUpload { get { return this._rebootDeviceAfterUpload; } set { this._rebootDeviceAfterUpload = value; } }

        FileIOService _fservice;
        Stream _fstream;

        string _devFilePath;
        int _chunkSize = 10000;

        long _currpos;

        bool _abort = false;
        bool _rebootDeviceAfterUpload = false;
        Device _dev;
        long _fullSize;

        GALVONIA.WelraNor.Hermes.Maintenance.IMaintenance _im;

        Device.Stati _status;
        /// <summary>
        /// Static, so every uploader uses the archive name read by the most recently constructed
        /// one.
        /// </summary>
        static string _archiveFileName;

        public HermesFWUploader(Device dev, string targetFilename)
        {
            this._dev = dev;
            this._devFilePath = targetFilename;
            this._currpos = 0;
            _archiveFileName = LibManager.getEldaTorInstance().getHermesArchiveFileName();

            _status = Device.Stati.FW_updating;
            // The null checks on _im below cover a missing maintenance service; without one, start
            // opens no archive stream.
            _im = ServiceFactory.CreateMaintenance((HermesDevice)_dev.IDevice);
            Console.WriteLine("_sourcepath: " + _archiveFileName);

            _abort = false;
        }

        public static class HermesFWVersion
        {
            static string _availableVersion;
            public static bool hasNewerVersion(Device dev) {
                if (EldaTor.isFirmwareUpdateForceMode()) {
                    return true;
                }

                string availFwVersion = HermesFWVersion.Version;
                string devFwVersion = dev.Version;

                string[] availParts = availFwVersion.Split('.');
                string[] devParts = devFwVersion.Split('.');

                if (availParts.Length == 4 && devParts.Length == 4) {
                    for (int i = 0; i < 4; i++) {
                        int availPart = Convert.ToInt16(availParts[i]);
                        int devPart = Convert.ToInt16(devParts[i]);
                        if (availPart < devPart) {
                            break;
                        }
                        if (availPart > devPart) {
                            dev.NewerFirmwareVersion = availFwVersion;
                            return true;
                        }
                    }
                }

                dev.NewerFirmwareVersion = null;
                return false;
            }

            public static string Version { get { return _availableVersion; } }

            /// <summary>
            /// Unpacks the gzip-compressed tar archive into a solimage folder under the user's
            /// application data, reads the first line of the version file at the given relative
            /// path, then removes the folder. Any exception is logged and leaves the version empty,
            /// and hasNewerVersion then reports no newer version unless force mode is on.
            /// </summary>
            public static void initAvailableVersion(string archiveFileName, string versionInArchiveFilename)
            {
                string archiveversion = "";

                DirectoryInfo solimagedir = null;
                try
                {
                    var tarin = ICSharpCode.SharpZipLib.Tar.TarArchive.CreateInputTarArchive(new System.IO.Compression.GZipStream(new FileStream(archiveFileName, FileMode.Open, FileAccess.Read), System.IO.Compression.CompressionMode.Decompress));

                    string omandir = "Fabrikam";
                    solimagedir = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "/" + omandir + "/solimage/");
                    if (solimagedir.Exists)
                    {
                        solimagedir.Delete(true);
                    }
                    else
                    {
                        solimagedir.Create();
                    }


                    tarin.ExtractContents(solimagedir.FullName);

                    var versionfile = new FileInfo(solimagedir.FullName + versionInArchiveFilename);
                    if (versionfile.Exists)
                    {
                        var sr = new StreamReader(versionfile.FullName);

                        archiveversion = sr.ReadLine();
                        sr.Close();
                    }

                    tarin.Close();
                }
                catch (Exception e)
                {
                    Console.WriteLine("Exception: " + e.Message);
                }
                System.Console.WriteLine("SOL_DEVICE:availableFW:" + archiveversion);
                _availableVersion = archiveversion;

                if (solimagedir != null && solimagedir.Exists)
                {
                    solimagedir.Delete(true);
                }

            }

                
        }

        /// <summary>
        /// Subscribes to echo replies before anything is sent, because every later step runs from
        /// those replies.
        /// </summary>
        public void start()
        {
            try
            {
                ((HermesDevice)_dev.IDevice).Diagnostics.EchoReplyReceived += echoReplyReceived;

                FileInfo fi = null;
                if (_im != null)
                {
                    _im.StartUpdateDownload();
                    fi = new FileInfo(_archiveFileName);
                    _fullSize = fi.Length;
                    _fstream = System.IO.File.OpenRead(fi.FullName);
                }
                _fservice = ((HermesDevice)_dev.IDevice).FileIO as FileIOService;
                // Opening with WriteErase and closing at once leaves an empty target file, so the
                // chunks that nextChunk appends start from zero.
                GALVONIA.WelraNor.Hermes.FileIO.File zielDatei = GALVONIA.WelraNor.Hermes.FileIO.File.Open(
                    _fservice.Device,
                    _devFilePath,
                    OpenFileMode.WriteErase);
                zielDatei.Close();

                // A failed status change is only logged; the upload still goes on.
                try
                {
                    _dev.Status = _status;
                }
                catch (Exception e) {
                    Logger.log(Logger.Type.Statechange, "Could not change state: " + e.ToString());
                }
                var dia = ((HermesDevice)_dev.IDevice).Diagnostics;
                dia.Ping(new byte[] { 0, 0x00 });

                var sname = _fservice.Device.SerialNumber;
                var d = LibManager.getEldaTorInstance().device4serial(sname);
                d.threadSaveTransmit(_dev.IDevice);
            }
            catch (Exception e)
            {
                // On failure the handler is detached and fwUpdater is cleared, so no reply drives
                // this uploader any further.
                Console.WriteLine("Exception " + e.Message);
                ((HermesDevice)_dev.IDevice).Diagnostics.EchoReplyReceived -= echoReplyReceived;
                if (_fstream != null)
                    _fstream.Close();
                _dev.fwUpdater = null;
            }
        }

        /// <summary>
        /// Only records the request; isAbort carries it out when the next echo reply asks for a
        /// chunk.
        /// </summary>
        public void abortTransfer() {
            _abort = true;
        }

        /// <summary>
        /// Acts only when a maintenance service exists. It detaches the echo handler so no further
        /// chunk is sent, reports the abort to the device, transmits, closes the archive and resets
        /// status, updater and progress.
        /// </summary>
        bool isAbort() { 
            if (_im != null){
                if (_abort) {
                    ((GALVONIA.WelraNor.Devices.Hermes.HermesDevice)_dev.IDevice).Diagnostics.EchoReplyReceived -= echoReplyReceived;
                    _im.AbortUpdateDownload(1);
                    _fservice.Device.Transmit();
                    _fstream.Close();
                    _dev.Status = Device.Stati.normal;
                    _dev.fwUpdater = null;
                    _dev.Progress = 0;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Reads up to ChunkSize bytes and appends them to the device file, which is reopened each
        /// time and sought to its end. A read shorter than the buffer marks the last chunk and
        /// sends a ping with 0xff as its second byte. Otherwise the ping carries the percent and
        /// 0xaa, and its reply reaches the default branch. For a 25000-byte archive: 40 after the
        /// first chunk, 80 after the second, then 5000 bytes and the final ping. A size that is a
        /// multiple of ChunkSize ends with one extra read of zero bytes.
        /// </summary>
        void nextChunk()
        {
            
            if (isAbort())
                return;
            
            byte[] data = new byte[_chunkSize];

            int zelldatenlaenge = _fstream.Read(data, 0, data.Length);
            GALVONIA.WelraNor.Hermes.FileIO.File zielDatei = GALVONIA.WelraNor.Hermes.FileIO.File.Open(
                _fservice.Device,
                _devFilePath,
                OpenFileMode.ReadWrite);
            zielDatei.Seek(SeekOffsetType.EndOfFile, 0);
            zielDatei.Write(data, 0, zelldatenlaenge);

            _currpos += zelldatenlaenge;

            zielDatei.Close();

            if (zelldatenlaenge < data.Length)
            {
                var dia = ((HermesDevice)_dev.IDevice).Diagnostics;
                byte[] p = new byte[2];
                p[1] = 0xff;
                dia.Ping(p);
            }
            else
            {
                // Computed in long before the cast, for example 100 * 20000 / 25000 = 80.
                var curppercent = (int)((100 * _currpos) / _fullSize);
                if (curppercent % 1 == 0)
                {
                    if (_im != null)
                        _im.UpdateDownloadProgress((Byte)curppercent);

                    var dia = ((HermesDevice)_dev.IDevice).Diagnostics;
                    byte[] p = new byte[2];
                    p[0] = (byte)curppercent;
                    p[1] = 0xaa;
                    dia.Ping(p);
                }
            }
        }

        /// <summary>
        /// Acts only on replies whose sender is exactly a DiagnosticsService and that carry exactly
        /// two bytes. The first byte becomes the shown progress, and the second picks the step.
        /// </summary>
        void echoReplyReceived(object sender, GALVONIA.WelraNor.Hermes.Diagnostics.EchoReplyReceivedEventArgs e)
        {
            if (sender.GetType().Equals(typeof(DiagnosticsService)))
            {
                if (e.Data.Count == 2)
                {
                    var b = e.Data[1];

                    Console.WriteLine("---" + b + "---" + _currpos);
                    _dev.Progress = e.Data[0];

                    switch (b)
                    {
                        case 0:
                            nextChunk();
                            break;
                        // The handler is detached first so that no further reply drives the
                        // upload. Then the maintenance service is told where the file lies under
                        // ../var/.
                        case 0xff:
                            ((GALVONIA.WelraNor.Devices.Hermes.HermesDevice)_dev.IDevice).Diagnostics.EchoReplyReceived -= echoReplyReceived;
                            if (_im != null)
                            {
                                _im.UpdateDownloadFinished("../var/" + _devFilePath);
                            }
                            if (rebootDeviceAfterUpload)
                            {

                                _im =  GALVONIA.WelraNor.Hermes.ServiceFactory.CreateMaintenance((GALVONIA.WelraNor.Devices.Hermes.HermesDevice)_dev.IDevice);
                                _im.RestartSol();
                            }

                            
                            _fservice.Device.Transmit();
                            _fstream.Close();
                            _dev.Status = Device.Stati.normal;
                            _dev.fwUpdater = null;
                            break;

                        default:
                            nextChunk();

                            break;
                    }
                }
            }
        }

    }
}
