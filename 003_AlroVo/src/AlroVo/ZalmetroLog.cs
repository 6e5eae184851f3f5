/*
 * Front end for the shared OwnLogging writer: SetLogFile must run first to create it, and until
 * then WriteLine and both log overloads do nothing. Each entry is prefixed with a timestamp, the
 * current thread's name and the calling method taken from the stack trace. log tags a message with
 * its LogType name, and the byte overload renders the bytes as hex first. GetStackTrace separately
 * condenses the current stack.
 */
using System;
using System.Text;
using System.Diagnostics;
using System.Threading;

namespace AlroVo
{
    internal class ZalmetroLog
    {
        public enum LogType
        {
            DeviceAppeard = 0,
            FirmwareVersionInfo = 1,
            ReceivedTelegram = 2,
            VersionTelegram = 3,
            TypeOfTelegram = 4,
            FirmewareFileInfo = 5,
            FirmewareUpdateInfo = 6,
            FirmewareWriteDatagramm = 7,
            FirmewareDataDatagramm = 8,
            FirmwareUpdateFinishedMessage = 9,
            ChannelChanging = 10,
            RouterDetails = 11,
            ConnectionDetails = 12,
            Statechange = 13,
            FileIO = 14,
        }
    
        public static void SetLogFile(string name)
        {
            try
            {  
                OwnLogging.CreateInstance(name);
            }
            catch (Exception exc)
            {
                // Creation errors such as an unwritable folder only reach the debug output; the
                // instance field is assigned only after construction succeeds, so any previous
                // instance stays in place.
                System.Diagnostics.Debug.WriteLine(exc);
            }
        }

        public static string GetStackTrace()
        {
            StringBuilder stackInfo = new StringBuilder();
            System.Diagnostics.StackTrace trace = new System.Diagnostics.StackTrace(System.Threading.Thread.CurrentThread, false);
            string[] trc = trace.ToString().Split(new string[] { System.Environment.NewLine },
                StringSplitOptions.RemoveEmptyEntries);
            for (int i = 1; i < trc.Length; i++)
            {
                // The scan starts after the first trace line. Frames without Oman shrink to a dot,
                // and a line break is added only after text not ending in a dot, so kept, other,
                // other, kept frames give A, a break, then ..B.
                if (!trc[i].Contains("Oman"))
                    trc[i] = ".";
                if ((i > 1) && (stackInfo[stackInfo.Length - 1] != '.'))
                    stackInfo.Append(System.Environment.NewLine);
                stackInfo.Append(trc[i]);
            }
            return stackInfo.ToString();
        }
        /// <summary>
        /// The caller's method name is taken from the first stack frame that does not mention
        /// ZalmetroLog, so frames from log() and WriteLine() are skipped.
        /// </summary>
        public static void WriteLine(string text)
        {
            if (OwnLogging.Instance != null)
            {
                // message without time and date
                System.Diagnostics.StackTrace trace = new System.Diagnostics.StackTrace(System.Threading.Thread.CurrentThread, false);
                string[] trc = trace.ToString().Split(new string[] { System.Environment.NewLine },
                    StringSplitOptions.RemoveEmptyEntries);
                // OManLog is the label used when every frame mentions ZalmetroLog.
                string message = "OManLog";
                for (int i = 0; i < trc.Length; i++)
                {
                    if ((trc[i].IndexOf("ZalmetroLog")) < 0)
                    {
                        message = trc[i];
                        // A frame such as "at AlroVo.OmanTimer.Watch(...)" is cut before the
                        // parenthesis and after the last space, leaving "AlroVo.OmanTimer.Watch".
                        int n = message.IndexOf('(');
                        if (n > 0)
                        {
                            message = message.Substring(0, n);
                            n = message.LastIndexOf(' ');
                            if (n > 0)
                                message = message.Substring(n + 1);

                        }
                        break;
                    }
                }
                //rest of message with time and date
                string restOfMessage = DateTime.Now.Year + ":" +
                DateTime.Now.Month.ToString().PadLeft(2, '0') + ":" +
                DateTime.Now.Day + " " +
                DateTime.Now.ToLongTimeString() + "." +
                DateTime.Now.Millisecond.ToString().PadLeft(3, '0') + "|";

                // The month and milliseconds are zero-padded but the day is not; an unnamed thread
                // shows as empty brackets.
                OwnLogging.Instance.Debug(  restOfMessage 
                                            + " [" 
                                            + Thread.CurrentThread.Name 
                                            + "]: " 
                                            + message 
                                            + ": " 
                                            + text);
            }
        }

        public static void log(ZalmetroLog.LogType type, byte[] theBytes)
        {
            log(type, ByteArrayToString(theBytes));
        }
        public static void log(ZalmetroLog.LogType type, string message)
        {

            // The LogType appears by its enum name, such as ReceivedTelegram, between runs of
            // tabs.
            WriteLine("\t\t\t" + type + "\t\t\t" + message);
        }

        public static string ByteArrayToString(byte[] theBytes)
        {
            string result = "";
            for (int i = 0; i < theBytes.Length; ++i)
            {
                // Each byte becomes 0x, two lowercase hex digits and a space, so {10, 255} gives
                // "0x0a 0xff ".
                result = result + "0x" + theBytes[i].ToString("x02") + " ";
            }

            return result;
        }
    }
}
