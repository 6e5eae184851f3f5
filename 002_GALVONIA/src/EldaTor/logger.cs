/*
 * Writes a timestamped message to the console and appends it to a per-type text file and to a
 * combined file in the temp folder.
 */
using System;
using System.IO;

namespace EldaTor {
    class Logger {
        public enum Type
        {
            DeviceAppeard,
            FirmwareVersionInfo,
            ReceivedTelegram,
            VersionTelegram,
            TypeOfTelegram,
            FirmewareFileInfo,
            FirmewareUpdateInfo,
            FirmewareWriteDatagramm,
            FirmewareDataDatagramm,
            FirmwareUpdateFinishedMessage,
            ChannelChanging,
            RouterDetails,
            ConnectionDetails,
            Statechange,
            FileIO
        };
        /// <summary>
        /// Logs the bytes as hex text through the string overload.
        /// </summary>
        public static void log(Type type, byte[] theBytes)
        {
            log(type, ByteArrayToString(theBytes));
        }

        /// <summary>
        /// The console line carries the type, but the file lines do not, so the combined file mixes
        /// all types without naming them. A failure to write either file is only reported on the
        /// console, and a failure on the first file skips the second.
        /// </summary>
        public static void log(Type type, string message)
        {

            Console.WriteLine(DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString() + "\t\t\t" + type.ToString()+"\t\t\t"+message        );
            try
            {
                {
                    var filename = Path.GetTempPath()+"/fabrikam_" + type.ToString() + ".txt";
                    File.AppendAllText(filename, DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString() + "\t\t\t"  + message + System.Environment.NewLine);
                }
                {
                    var filename = Path.GetTempPath()+"/fabrikam_combined.txt";
                    File.AppendAllText(filename, DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString() + "\t\t\t" + message + System.Environment.NewLine);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("could not write files to :" + Path.GetTempPath() + ": " + e.ToString());
            }
        }
        /// <summary>
        /// Produces unpadded uppercase hex with a trailing space: the bytes 0x0A and 0xFF give "0xA
        /// 0xFF ".
        /// </summary>
        private static string ByteArrayToString(byte[] theBytes) {
            string returnString = "";
            for (int i = 0; i < theBytes.Length; i++) {
                returnString += "0x" + theBytes[i].ToString("X") + " ";
            }
            return returnString;
        }
    }
}
