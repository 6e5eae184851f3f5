/*
 * Reads a device's status entries asynchronously and hands them back as a key/value dictionary.
 * start arms the device watchdog, subscribes to ReadSucceeded, issues a status read and transmits
 * it. If the read succeeds first, the watchdog is stopped, both handlers are detached and Done is
 * raised with the entries. If the watchdog fires first, NoResponse is raised with the timeout in
 * milliseconds.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using GALVONIA.WelraNor.Hermes;
using GALVONIA.WelraNor.Hermes.FileIO;
using GALVONIA.WelraNor.Devices.Hermes;
using System.Timers;

namespace EldaTor
{
    class StatusDownloader
    {
        public event EventHandler<GenericEventArgs<Dictionary<string, string>>> Done;

        public event EventHandler<GenericEventArgs<string>> NoResponse;




        internal File _fileDescriptor;

        internal File fileDescriptor
        {
            get { return _fileDescriptor; }
            set { _fileDescriptor = value; }
        }

        Device _device;
        private int NUMBYTESREQUESTED = 229;

        public StatusDownloader(Device dev)
        {
            _device = dev;
        }

        public void start()
        {
            try
            {
                // The handler is removed when the read succeeds or the watchdog expires.
                _device.watchdog.Elapsed += new ElapsedEventHandler(watchdog_Elapsed);
                // The watchdog is running before the request goes out, so a device that never
                // answers still ends in NoResponse.
                _device.watchdog.start();

                fileDescriptor = File.GetStatus((IHermesDevice)_device.IDevice);
                fileDescriptor.ReadSucceeded += new EventHandler<GALVONIA.WelraNor.Hermes.FileIO.File.FileIOSucceededEventArgs>(fileDescriptor_ReadSucceeded);
                fileDescriptor.Read(NUMBYTESREQUESTED);
                _device.threadSaveTransmit(_device.IDevice);
            }
            catch (Exception ex)
            {
                // A failure while setting up the request is only written to the console; neither
                // Done nor NoResponse is raised for it, though the watchdog may still fire later.
                Console.WriteLine("ex:" + ex);
            }
        }

        /// <summary>
		/// Event handler for the watchdog expiring before the device responded
        /// </summary>
        /// <param name="sender">The watchdog</param>
        /// <param name="e">The timer event data</param>
        void watchdog_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Only the watchdog subscription is removed here; the ReadSucceeded subscription stays
            // attached.
            _device.watchdog.Elapsed -= watchdog_Elapsed;
            GenericEventArgs<String>.Raise(NoResponse, this, 
                "No response after " + _device.watchdog.Timeout + " ms");
           
            
        }
        
        
        void fileDescriptor_ReadSucceeded(object sender, File.FileIOSucceededEventArgs e)
        {
            _device.watchdog.stop();
            _device.watchdog.Elapsed -= watchdog_Elapsed;
            fileDescriptor.ReadSucceeded -= new EventHandler<GALVONIA.WelraNor.Hermes.FileIO.File.FileIOSucceededEventArgs>(fileDescriptor_ReadSucceeded);


            fileDescriptor.Close();
            // The cast expects the status read to deliver GetStatusSucceededEventArgs; any other
            // event data type throws InvalidCastException.
            File.GetStatusSucceededEventArgs st = (File.GetStatusSucceededEventArgs)e;

            Dictionary<string, string> stats = new System.Collections.Generic.Dictionary<string, string>();

             foreach (StatusEntry statusEntry in st.StatusEntries)
             {
                 // Dictionary.Add throws ArgumentException on a repeated key, so two entries with
                 // the same key would stop Done from being raised.
                 stats.Add(statusEntry.Key, statusEntry.Value);
             }
            GenericEventArgs<Dictionary<string, string>>.Raise(Done, this, stats);

        }
    }
}
