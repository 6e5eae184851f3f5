/*
 * Turns FileIOService's event-based checksum request for one fixed path into a single pending
 * callback. GetChecksum stores the callback and sends the request. The CheckSumReceived handler
 * calls the callback once when a reply for exactly that path arrives, then clears it so another
 * request can start. The constructor subscribes and Dispose unsubscribes.
 */
using System;

namespace GALVONIA.WelraNor.Hermes.FileIO
{
    class ClientChecksum : IDisposable
    {
        FileIOService _fileIO;
        string _path = null;
        ChecksumCallback _callback = null;

        public ClientChecksum(IHermesDevice device, string path)
        {
            _path = path;
            _fileIO = (FileIOService)((Devices.Hermes.HermesDevice)device).FileIO;
            _fileIO.CheckSumReceived += new EventHandler<CheckSumReceivedEventArgs>(_fileIO_CheckSumReceived);
        }

        void _fileIO_CheckSumReceived(object sender, CheckSumReceivedEventArgs e)
        {
            if (_callback != null)
            {
                // Exact match: only a reply for _path itself completes the pending request,
                // e.g. "res/a" does not match "res".
                if (string.Equals(e.Path, _path, StringComparison.Ordinal))
                {
                    _callback(e.CheckSum);
                    _callback = null;
                }
            }
        }

        public void GetChecksum(ChecksumCallback callback)
        {
            // A second call while a request is pending throws. A reply that arrives with no
            // pending callback is ignored.
            if (_callback != null) throw new InvalidOperationException("Only one GetChecksum can be pending for the path " + _path);
            _callback = callback;
            _fileIO.GetCheckSum(_path);
        }

        #region IDisposable Members

        public void Dispose()
        {
            // A new delegate with the same target and method removes the earlier subscription,
            // because delegate equality compares target and method.
            _fileIO.CheckSumReceived -= new EventHandler<CheckSumReceivedEventArgs>(_fileIO_CheckSumReceived);
        }

        #endregion
    }
}
