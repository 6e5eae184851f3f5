/*
 * Reads one file from a Hermes device in chunks of 229 bytes. start opens the file, arms the
 * device watchdog, requests the first chunk and transmits. Each successful read appends its bytes
 * and either asks for the next chunk or, on a short chunk, closes the file and raises Done with
 * everything collected. A watchdog timeout or an exception in start raises NoResponse instead.
 */
using System;
using System.Collections.Generic;
using GALVONIA.WelraNor.Devices.Hermes;
using System.Timers;
using System.Runtime.ConstrainedExecution;
using System.Threading;
using GALVONIA.WelraNor.Hermes.Diagnostics;
using GALVONIA.WelraNor.Hermes.FileIO;
using GALVONIA.WelraNor.Utils;

namespace EldaTor
{
    class FileDownloader
    {
        string _arg;

        private Device _device;



        public event System.EventHandler<GenericEventArgs<String>> NoResponse;
        /// <summary>
        /// Carries the list that collects every chunk this instance has read.
        /// </summary>
        public event System.EventHandler<GenericEventArgs<List<byte>>> Done;

        internal GALVONIA.WelraNor.Hermes.FileIO.File _fileDescriptor;

        public string Filepath { get { return _arg; } }


        internal GALVONIA.WelraNor.Hermes.FileIO.File fileDescriptor
        {
            get { return _fileDescriptor; }
            set { _fileDescriptor = value; }
        }

        /// <summary>
        /// Never cleared, so a second start on the same instance appends to the first result.
        /// </summary>
        List<byte> _fileData = new List<byte>(0);
        /// <summary>
        /// A read returning fewer bytes than this marks the end. For example, a 500-byte file
        /// arrives as 229, 229 and 42 bytes. A file of exactly 458 bytes needs a third, shorter or
        /// empty reply before Done is raised.
        /// </summary>
        int NUMBYTESREQUESTED = 229;
 
        public FileDownloader(Device dev, string arg)
        {
            _device = dev;
            _arg = arg;

        }

        public void start()
        {
            try
            {
                GALVONIA.WelraNor.Hermes.FileIO.FileIOService fservice = ((HermesDevice)_device.IDevice).FileIO as GALVONIA.WelraNor.Hermes.FileIO.FileIOService;
                GALVONIA.WelraNor.Hermes.FileIO.File dev_file = fservice.OpenFile(_arg, 0x01);
                fileDescriptor = dev_file;
                Logger.log(Logger.Type.FileIO, "opened file: " + _arg + " mit filedesriptor " + fileDescriptor);

                // The watchdog belongs to the Device and is shared, so the handler is removed
                // again on every exit path.
                _device.watchdog.Elapsed += new ElapsedEventHandler(watchdog_Elapsed);
                _device.watchdog.start();
                dev_file.ReadSucceeded += new EventHandler<GALVONIA.WelraNor.Hermes.FileIO.File.FileIOSucceededEventArgs>(devFile_ReadSucceeded);
                dev_file.Read(NUMBYTESREQUESTED);
                _device.threadSaveTransmit(fservice.Device);
            }
            catch (Exception ex)
            {
                Console.WriteLine("ex:"+ex);
                // On any failure the timeout handler is detached and the exception message is
                // reported through NoResponse.
                _device.watchdog.Elapsed -= watchdog_Elapsed;
                GenericEventArgs<String>.Raise(NoResponse, this, ex.Message);
            }
        }

        void watchdog_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Detaching first means a timeout is reported once for this download.
            _device.watchdog.Elapsed -= watchdog_Elapsed;

            GenericEventArgs<String>.Raise(NoResponse, this,  "no response in " + _device.watchdog.Timeout + " ms");

        }

        private void devFile_ReadSucceeded(object sender, GALVONIA.WelraNor.Hermes.FileIO.File.FileIOSucceededEventArgs e)
        {
            // Stopped on each reply and retriggered only when another chunk is requested.
            _device.watchdog.stop();

            GALVONIA.WelraNor.Hermes.FileIO.File.ReadSucceededEventArgs readeventargs = (GALVONIA.WelraNor.Hermes.FileIO.File.ReadSucceededEventArgs)e;

            for (int i = 0; i < readeventargs.Data.Count; i++)
            {
                _fileData.Add(readeventargs.Data[i]);
            }

            if (readeventargs.Data.Count < NUMBYTESREQUESTED)
            {
                fileDescriptor.Close();
                fileDescriptor.ReadSucceeded -= new EventHandler<GALVONIA.WelraNor.Hermes.FileIO.File.FileIOSucceededEventArgs>(devFile_ReadSucceeded);
                _device.watchdog.Elapsed -= watchdog_Elapsed;
                // Close and unsubscribe happen before Done, so no later read reply reaches this
                // handler.
                GenericEventArgs<List<byte>>.Raise(Done, this, _fileData);
            }
            else
            {
                _device.watchdog.retrigger();
                fileDescriptor.Read(NUMBYTESREQUESTED);
            }
        }

    }
}
