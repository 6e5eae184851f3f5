/*
 * Base for telegram log writers that formats sent and received telegrams as ASCII text and hands
 * the bytes to the subclass's Write. Header and data formatting come from OMTeleLogFormater.
 * Subclasses decide where the bytes go and set _logFileEnabled.
 */
using System.Text;
using System.Runtime.CompilerServices;
using GALVONIA.WelraNor.Utils;
using GALVONIA.WelraNor.Utils.Logging;

namespace GALVONIA.WelraNor.ProtocolLayer
{
    abstract class OmanTeleLogfileWriterImpl : IOmanTeleLogfileWriter
    {
        /// <summary>
        /// Checked before any formatting, so a disabled writer does no work.
        /// </summary>
        protected bool _logFileEnabled = false;

        #region C'tor
        protected OmanTeleLogfileWriterImpl()
        {
        }
        #endregion

        #region IOmanTeleLogfileWriter Members

        public abstract void Write(byte[] data);

        public abstract void WriteByte(byte data);

        /// <summary>
        /// Uses an exact type test. Plain TelegramType0Impl telegrams log the hex telegram number,
        /// hex instruction and TelegramData, separated by '|'. All others, including subclasses
        /// such as HermesTelegram, log only the concatenated raw data of their commands. Example:
        /// number 0x1F and instruction 0x05 give "1F|5|" before the data.
        /// </summary>
        private static void AppendLogTele(StringBuilder sbTarget, bool input, ITelegram tele)
        {
            OMTeleLogFormater.AppendLogHeader(sbTarget, input, tele.SerialNumber.ToString());

            if (tele.GetType() == typeof(TelegramType0Impl))
            {
                ITelegramType0 t0 = (ITelegramType0)tele;

                sbTarget.Append(t0.TelegramNumber.ToString("X"));
                sbTarget.Append("|");
                sbTarget.Append(((byte)t0.Instruction).ToString("X"));
                sbTarget.Append("|");

                byte[] data = t0.TelegramData;
                OMTeleLogFormater.AppendLogData(sbTarget, data);
            }
            else
            {
                GALVONIA.Collections.ByteCollection bytes = new GALVONIA.Collections.ByteCollection(240);
                
                for (int idxCmds = 0; idxCmds < tele.Data.Count; idxCmds++)
                    bytes.Add(tele.Data[idxCmds].RawData);

                byte[] data = bytes.GetBytes();
                OMTeleLogFormater.AppendLogData(sbTarget, data);
            }
        }

        /// <summary>
        /// Synchronized locks the instance, so entries from different threads are formatted and
        /// written one after another.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void WriteReceivedTele(ITelegram tele)
        {
            if (_logFileEnabled)
            {
                StringBuilder logTele = new StringBuilder(1024);

                AppendLogTele(logTele, true, tele);

                Write(Encoding.ASCII.GetBytes(logTele.ToString()));
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void WriteSendTele(ITelegram tele)
        {
            if (_logFileEnabled)
            {
                StringBuilder logTele = new StringBuilder(1024);

                AppendLogTele(logTele, false, tele);

                Write(Encoding.ASCII.GetBytes(logTele.ToString()));
            }
        }

        public virtual void Dispose()
        {

        }
        #endregion
    }
}
