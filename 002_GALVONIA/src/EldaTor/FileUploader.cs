/*
 * Uploads a stream to a file on a Hermes device, pacing chunks with echo pings. start sets the
 * device status (file_upload unless another is given) and subscribes to echo replies. It then
 * opens the target with WriteErase and closes it, sends a ping of {0, 0} and transmits. Each
 * two-byte echo reply sets the device progress from byte 0 and acts on byte 1. Status 255 ends the
 * upload; any other status appends the next chunk. That chunk's own ping carries 0xAA to ask for
 * more, or 0xFF after the last, short chunk.
 */
using System;
using GALVONIA.WelraNor.Devices.Hermes;
using GALVONIA.WelraNor.Hermes;
using GALVONIA.WelraNor.Hermes.FileIO;
using GALVONIA.WelraNor.Hermes.Diagnostics;
using GALVONIA.WelraNor.Hermes.Maintenance;
using System.IO;
using System.Timers;
using GALVONIA.WelraNor.Utils;

namespace EldaTor
{
    class FileUploader
    {
        /// <summary>
        /// Set in start. nextChunk and the finish step both depend on it.
        /// </summary>
        FileIOService _fservice;

        Stream _fstream;
        String _devFilePath;
        long _currpos = 0;
        Device _dev = null;
        /// <summary>
        /// Taken from stream.Length, so the stream must support Length.
        /// </summary>
        long _fullSize = 0;

        bool _rebootDeviceAfterUpload = false;
        public bool rebootDeviceAfterUpload { get { return _rebootDeviceAfterUpload; } set { _rebootDeviceAfterUpload = value; } }

        /// <summary>
        /// Each chunk appends up to this many bytes to the end of the device file.
        /// </summary>
        int _chunkSize = 229;

        /// <summary>
        /// The second constructor replaces this status. It is applied at start, and normal is
        /// restored on finish or failure.
        /// </summary>
        Device.Stati _status = Device.Stati.file_upload;


        public FileUploader(Device dev, Stream stream , string targetFilename)
        {

            _dev = dev;
            _devFilePath = targetFilename;
            _currpos = 0;
            _fstream = stream;
            _fullSize = stream.Length;
        }

        public FileUploader(Device dev, Stream stream, string targetFilename, Device.Stati status)
        {

            _dev = dev;
            _devFilePath = targetFilename;
            _currpos = 0;
            _fstream = stream;
            _fullSize = stream.Length;
            _status = status;
        }

        public void start()
        {
            try
            {

                // set status to file-upload
                try
                {
                    // If the status cannot be set, the upload does not start and no handler is
                    // attached.
                    _dev.Status = _status;
                }
                catch (Exception e)
                {
                    Logger.log(Logger.Type.Statechange, "Could not change state: " + e.ToString());
                    return;
                }
                //set eventhandler for echo responses
                ((HermesDevice)_dev.IDevice).Diagnostics.EchoReplyReceived += new
                    System.EventHandler<GALVONIA.WelraNor.Hermes.Diagnostics.EchoReplyReceivedEventArgs>
                    (echoReplyReceived);


                //start uploading of file - open file 
                _fservice = ((HermesDevice)_dev.IDevice).FileIO as GALVONIA.WelraNor.Hermes.FileIO.FileIOService;


                // neues Filedescriptor anfordern
                // existierende datei wird gelöscht.
                GALVONIA.WelraNor.Hermes.FileIO.File devFile = GALVONIA.WelraNor.Hermes.FileIO.File.Open(_fservice.Device, _devFilePath, OpenFileMode.WriteErase);
                // Opening with WriteErase and closing right away leaves an empty target file that
                // later chunks append to.
                devFile.Close();


                // send a first echo-ping
                IDiagnostics diagService = ((HermesDevice)_dev.IDevice).Diagnostics;
                byte[] test = new byte[2];
                // The device echoes {0, 0} back, and status 0 makes the reply handler send the
                // first chunk.
                diagService.Ping(test);


                // Transmission goes through the EldaTor's own Device for this serial number, found
                // through the library manager.
                Device eldaTorDevice = LibManager.getEldaTorInstance().device4serial(_fservice.Device.SerialNumber);
                eldaTorDevice.threadSaveTransmit(_dev.IDevice);

            }
            catch (Exception e)
            {
                System.Console.WriteLine("Exception "+e.Message);
                try
                {
                    ((HermesDevice)_dev.IDevice).Diagnostics.EchoReplyReceived -= new EventHandler<EchoReplyReceivedEventArgs>(echoReplyReceived);
                    _dev.Status = Device.Stati.normal;
                }
                catch (Exception ex)
                {
                    Logger.log(Logger.Type.Statechange, "Could not change state: " + ex.ToString());
                }
            }
        }

        private void nextChunk()
        {
            //next chunk

            byte[] buf = new byte[_chunkSize];
            // The file is reopened, seeked to its end, written and closed for every chunk.
            int bytesRead = _fstream.Read(buf, 0, buf.Length);

            GALVONIA.WelraNor.Hermes.FileIO.File devFile = GALVONIA.WelraNor.Hermes.FileIO.File.Open(_fservice.Device, _devFilePath, OpenFileMode.ReadWrite);
            devFile.Seek(SeekOffsetType.EndOfFile,0);
            devFile.Write(buf, 0, bytesRead);
            _currpos += bytesRead;
            devFile.Close();

            // A short read marks the end. An empty stream writes 0 bytes on the first call and
            // goes straight to the 0xFF ping, so _fullSize is never divided by zero.
            if (bytesRead < buf.Length)
            {
                // call with special value
                IDiagnostics diagService = ((HermesDevice)_dev.IDevice).Diagnostics;
                byte[] data = new byte[2];
                data[1] = 0xFF;
                diagService.Ping(data);
            }
            else
            {
                // Progress percent in integer math: with 458 bytes, the pings carry 50 after the
                // first chunk and 100 after the second. Then a read of 0 bytes sends the final
                // 0xFF ping.
                int percent = (int)(100 * _currpos / _fullSize);
                if (percent % 1 == 0)
                {
                    IDiagnostics diagService = ((HermesDevice)_dev.IDevice).Diagnostics;
                    byte[] data = new byte[2];
                    data[0] = (byte)percent;
                    data[1] = 0xAA; // status: do another next chunk
                    diagService.Ping(data);
                }
            }
        }

        private void echoReplyReceived(object sender, EchoReplyReceivedEventArgs e)
        {
            // Only two-byte echoes from the diagnostics service are used. Byte 0 is the echoed
            // percent and byte 1 the step status.
            if (sender.GetType().Equals(typeof(GALVONIA.WelraNor.Hermes.Diagnostics.DiagnosticsService)))
            {
                if (e.Data.Count == 2)
                {
                    byte status = e.Data[1];
                    _dev.Progress = e.Data[0];
                    switch (status)
                    {

                        case 0: // multichunk, got response for chunk - > give next
                            nextChunk();
                            break;

                        case 255: //finished
                            try
                            {
                                // If restoring normal fails, the loop stops here with the handler
                                // still attached and the stream open.
                                _dev.Status = Device.Stati.normal;
                            }
                            catch (Exception ex)
                            {
                                Logger.log(Logger.Type.Statechange, "Could not change state: " + ex.ToString());
                                break;
                            }
                            ((HermesDevice)_dev.IDevice).Diagnostics.EchoReplyReceived -= new EventHandler<EchoReplyReceivedEventArgs>(echoReplyReceived);

                            if (rebootDeviceAfterUpload)
                            {
                                IMaintenance _hermes = ServiceFactory.CreateMaintenance((HermesDevice)_dev.IDevice);
                                // Restart is only queued here and goes out with the Transmit
                                // below.
                                _hermes.RestartSol();
                            }

                            
                            _fservice.Device.Transmit();
                            _fstream.Close();

                            // Clearing fwUpdater on the device marks the upload as finished.
                            _dev.fwUpdater = null;
                            break;

                        // Includes the 0xAA echo of a full chunk, which asks for the next one.
                        default: // response to file descriptor
                            nextChunk();
                            break;
                    }
                }
            }
        }

    }
}
