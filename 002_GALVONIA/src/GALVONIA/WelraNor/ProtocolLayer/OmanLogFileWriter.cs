/*
 * Writes telegram log text to a caller-supplied stream and flushes after every write. Open
 * attaches the stream, enables logging when the stream is non-null and writes a header line; Close
 * flushes and closes it. Each write locks both this object and the stream and rechecks the stream
 * reference. A write racing with Close is therefore dropped rather than touching a closed stream.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using GALVONIA.WelraNor.Utils;

namespace GALVONIA.WelraNor.ProtocolLayer
{
    class OmanLogFileWriter : OmanTeleLogfileWriterImpl
    {
        /// <summary>
        /// Owned after Open; Close and Dispose(true) flush and close it.
        /// </summary>
        private Stream _logStream;

        public OmanLogFileWriter() : base()
        {
        }

        ~OmanLogFileWriter()
        {
            Dispose();
        }

        #region IOmanTeleLogfileWriter Members

        public void Open(Stream logFileStream)
        {
            _logStream = logFileStream;
            // A null stream leaves logging disabled, so the header write below is skipped.
            _logFileEnabled = _logStream != null;
            // File header 
            Write(System.Text.Encoding.ASCII.GetBytes("DATA LOGGING OPENED ............\r\n"));
        }

        public void Close()
        {
            // The local copy lets the lock and the null check work on one reference while another
            // thread may null the field.
            Stream stream = _logStream;
            if (stream == null)
                return;
            lock (stream)
            {
                if (_logStream != null)
                {
                    _logStream.Flush();
                    _logStream.Close();
                    _logStream = null;
                }
            }
        }

        public bool LogFileEnabled
        {
            get { return _logFileEnabled; }
            set
            {
                _logFileEnabled = value;
            }
        }

        /// <summary>
        /// Synchronized locks this instance for the whole call, in addition to the stream lock
        /// inside.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public override void Write(byte[] data)
        {
            if (_logFileEnabled)
            {
                Stream stream = _logStream;
                if (stream == null)
                    return;
                lock (stream)
                {
                    // Close may have cleared the field after the snapshot; the write is skipped
                    // then.
                    if (_logStream != stream)
                        return;
                    stream.Write(data, 0, data.Length);
                    stream.Flush();
                }
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public override void WriteByte(byte data)
        {
            if (_logFileEnabled)
            {
                Stream stream = _logStream;
                if (stream == null)
                    return;
                lock (stream)
                {
                    if (_logStream != stream)
                        return;
                    stream.WriteByte(data);
                    stream.Flush();
                }
            }
        }

        /// <summary>
        /// Only disposing == true flushes and closes the stream; otherwise the reference is dropped
        /// without closing. The parameterless Dispose, and with it the finalizer, takes that second
        /// path.
        /// </summary>
        public void Dispose(bool disposing)
        {
            _logFileEnabled = false;
            if (disposing && (_logStream != null))
                Close();
            else
            {
                if (_logStream != null)
                {
                    lock (_logStream)
                    {
                        _logStream = null;
                    }
                }
            }
            GC.SuppressFinalize(this);
        }

        public override void Dispose()
        {
            Dispose(false);
        }
        #endregion
    }
}
