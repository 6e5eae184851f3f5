using System;
using System.IO;
using GALVONIA.WelraNor.Devices.Hermes;
using GALVONIA.WelraNor.Hermes.FileIO;
using GALVONIA.WelraNor.Hermes;
using File = GALVONIA.WelraNor.Hermes.FileIO.File;

namespace EldaTor
{
    class SimpleFileUploader
    {
        private FileIOService _fservice;
        private System.IO.Stream _fstream;
        private string _devFilePath;
        /// <summary>
        /// The stream is read and written to the device in chunks of this size.
        /// </summary>
        private int _chunkSize = 229;
        private Device _dev;
        private EldaTor _ol;
        private long _fullSize;

        public SimpleFileUploader(EldaTor ol, Device dev, System.IO.Stream stream, string targetFilename)
        {
            _dev = dev;
            _ol = ol;
            _devFilePath = targetFilename;
            _fstream = stream;
            _fullSize = stream.Length;
         
        }
        public void start()
        {
            try
            {
                _fservice = ((HermesDevice)_dev.IDevice).FileIO as FileIOService;

                //open a file
                File opened2 = File.Open(_fservice.Device, _devFilePath, OpenFileMode.WriteErase);
                opened2.Close();

                byte[] data2 = new byte[_chunkSize];
                // Rewinds first so the upload always starts at byte 0 of the stream, wherever the
                // caller left it.
                _fstream.Seek(0, SeekOrigin.Begin);
                int numBytesRead;
                //send a file
                opened2 = File.Open(_fservice.Device, _devFilePath, OpenFileMode.ReadWrite);
                while ((numBytesRead = _fstream.Read(data2, 0, data2.Length)) > 0)
                {
                    opened2.Write(data2, 0, numBytesRead);
                }
                opened2.Close();
                // The queued file operations are sent only by this call; before it nothing reaches
                // the device.
                _dev.threadSaveTransmit(_dev.IDevice);


                _fstream.Close();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception " + ex.Message);
            }
        }
    }
}
