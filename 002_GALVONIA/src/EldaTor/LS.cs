/*
 * Lists one directory on a device in the background and hands back its entries through the Done
 * event. start opens a directory listing for "/" + arg + "/" that asks for size, checksum and
 * owner rights, subscribes fileDescriptor_ReadSucceeded, requests a first chunk and transmits.
 * Each completed read re-enters the handler, which keeps requesting chunks until enough entries
 * have arrived, then closes the descriptor, unsubscribes and raises Done. fileDescriptor is the
 * state shared between start and the handler.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;


namespace EldaTor
{
    /// <summary>
    /// High level LS work
    /// </summary>
    internal class LS
    {
        #region Fields
        private Device _device;
        /// <summary>
        /// Byte count requested by every Read call, both the first one in start and each resumed
        /// one.
        /// </summary>
        private int NUMBYTESREQUESTED = 229;
        private string _arg;
        internal GALVONIA.WelraNor.Hermes.FileIO.File _fileDescriptor;
        #endregion

        #region Properties
        internal GALVONIA.WelraNor.Hermes.FileIO.File fileDescriptor
        {
            get { return _fileDescriptor; }
            set { _fileDescriptor = value; }
        }
        #endregion

        #region noException-events

        #region Done
        internal event EventHandler<GenericEventArgs<List<GALVONIA.WelraNor.Hermes.FileIO.DirectoryEntry>>> Done;
        #endregion

        #endregion noException-events

        public LS(Device dev, string arg)
        {
            _device = dev;
            _arg = arg;
        }

        public void start()
        {
            try
            {
                Logger.log(Logger.Type.FileIO, "starting ls for directory:" + _arg);
                fileDescriptor = GALVONIA.WelraNor.Hermes.FileIO.File.LsDir((GALVONIA.WelraNor.Hermes.IHermesDevice)_device.IDevice, "/" + _arg + "/", GALVONIA.WelraNor.Hermes.FileIO.LsDirMode.ListSize | GALVONIA.WelraNor.Hermes.FileIO.LsDirMode.ListCheckSum | GALVONIA.WelraNor.Hermes.FileIO.LsDirMode.ListOwnerRights); 
                // Subscribed before Read so that no completion is missed; the handler removes this
                // subscription once the listing ends.
                fileDescriptor.ReadSucceeded += new EventHandler<GALVONIA.WelraNor.Hermes.FileIO.File.FileIOSucceededEventArgs>(this.fileDescriptor_ReadSucceeded);
                fileDescriptor.Read(NUMBYTESREQUESTED);
         
                // Runs after Read so that the chunk request already exists when the device
                // transmits.
                _device.threadSaveTransmit(_device.IDevice);
            }
            catch (Exception ex)
            {
                // Failures are only printed, and Done is not raised, so subscribers receive
                // nothing for this listing.
                Console.WriteLine("ex:" + ex.ToString());
            }
        }

        void fileDescriptor_ReadSucceeded(object sender, GALVONIA.WelraNor.Hermes.FileIO.File.FileIOSucceededEventArgs e)
        {
            Logger.log(Logger.Type.FileIO, "ls done for directory:" + _arg);
            GALVONIA.WelraNor.Hermes.FileIO.File.LsDirSucceededEventArgs args = e as GALVONIA.WelraNor.Hermes.FileIO.File.LsDirSucceededEventArgs;
            
            
            // For example, with 40 entries expected and 25 received, another chunk is read and the
            // handler stays subscribed to run again.
            if (args.DirectoryEntries.Count < args.ExpectedNrOfEntries)
            {
                fileDescriptor.Read(NUMBYTESREQUESTED);
                Console.WriteLine("ls not finish yet, resuming..");
                return; // transaction must be resumed, (will occur with many files in folder..)
            }
            else
            {
                // Reached once the received count matches or exceeds the expected count.
                fileDescriptor.Close();
                Logger.log(Logger.Type.FileIO, "ls filedescriptor closed");

                // descriptor should now be closed let skip dups
                fileDescriptor.ReadSucceeded -= new EventHandler<GALVONIA.WelraNor.Hermes.FileIO.File.FileIOSucceededEventArgs>(this.fileDescriptor_ReadSucceeded);

                // Passes the entries collected across all chunks, and only after the descriptor is
                // closed.
                GenericEventArgs<List<GALVONIA.WelraNor.Hermes.FileIO.DirectoryEntry>>.Raise(Done, this, args.DirectoryEntries);
            }
        }
    }
}
