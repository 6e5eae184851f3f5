/*
 * Sends logged telegram text to the NLog logger named OmanTeleLog instead of a file, decoding
 * bytes with the system default encoding; logging is enabled from construction.
 */
using System.Text;

namespace GALVONIA.WelraNor.ProtocolLayer
{
    class OmanTeleLog : OmanTeleLogfileWriterImpl
    {
        private static NLog.Logger _logger = NLog.LogManager.GetLogger("OmanTeleLog");

        public OmanTeleLog()
            : base()
        {
            _logFileEnabled = true;
        }

        #region IOmanTeleLogfileWriter Members
        public override void WriteByte(byte data)
        {
            // Newline bytes are dropped, so they never become entries of their own.
            if (data != '\n')
                _logger.Info(System.Text.Encoding.Default.GetString(new byte[] { data }, 0, 1));
        }

        public override void Write(byte[] data)
        {
            // One trailing newline is cut off. data must hold at least one byte, because its last
            // element is read.
            int end = (data[data.Length - 1] == '\n') ? data.Length - 1 : data.Length;
            _logger.Info(System.Text.Encoding.Default.GetString(data, 0, end));
        }
        #endregion
    }
}
