/*
 * Appends timestamped text lines to rangelog.txt in the user's personal folder. It writes a line
 * at startup, a line when a device starts or stops range checking, and a line for each reported
 * range entry. Every writer goes through appendRangeLogEntry, which opens the file in append mode,
 * writes one line and closes it again.
 */
using System;
using System.IO;


namespace EldaTor
{
    class Rangelog
    {
        public static void notifyDordaDexStartup()
        {
            string text = "zalmetro started at " + string.Format("{0:MM-dd-yyyy,HH:mm:ss}", DateTime.Now);
            Rangelog.appendRangeLogEntry(text);
        }

        /// <summary>
        /// Only the normal→rangechecking and rangechecking→normal transitions write a line; any
        /// other pair of states writes nothing.
        /// </summary>
        public static void notifyStatusChange(Device dev, Device.Stati oldState, Device.Stati newState)
        {
            if (oldState == Device.Stati.normal && newState == Device.Stati.rangechecking)
            {
                string text = "RangeLog started for snr " + dev.Serialnumber + " at " + string.Format("{0:MM-dd-yyyy,HH:mm:ss}", DateTime.Now);
                Rangelog.appendRangeLogEntry(text);
            }
            if (oldState == Device.Stati.rangechecking && newState == Device.Stati.normal)
            {
                string text = "RangeLog stopped for snr " + dev.Serialnumber + " at " + string.Format("{0:MM-dd-yyyy,HH:mm:ss}", DateTime.Now);
                Rangelog.appendRangeLogEntry(text);
            }
        }

      
        public static void reportRangeEntry(Device dev)
        {
            // The hour is not zero-padded, while minutes, seconds and milliseconds are, so
            // 09:05:07.034 gives "90507.034" and 14:05:07.034 gives "140507.034".
            string hour = string.Format("{0:0}", DateTime.Now.Hour);
            string minutes = string.Format("{0:00}", DateTime.Now.Minute);
            string seconds = string.Format("{0:00}", DateTime.Now.Second);
            string millis = string.Format("{0:000}", DateTime.Now.Millisecond);
            string time = hour + minutes + seconds + "." +millis;
            string text = dev.Serialnumber  + ", " + time + ", " + string.Format("{0:MM-dd-yyyy}", DateTime.Now);
            Rangelog.appendRangeLogEntry(text);
        }

        public static void appendRangeLogEntry(string text)
        {
            // The true argument appends to the file and creates it if it is missing; each entry
            // ends with "\n" on every platform.
            StreamWriter stream = new StreamWriter(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "/rangelog.txt", true);
            stream.Write(text + "\n");
            stream.Close();
        }
    }
}
