/*
 * CreateInstance builds the shared instance and rebuilds it only when a different name is
 * requested, so repeated calls with the same name reuse the open writer; Instance stays null until
 * the first call. Debug writes each line and flushes it at once, locking on the writer so
 * concurrent callers do not interleave their lines.
 */
using System;
using System.Diagnostics;

using System.IO;

namespace AlroVo
{
    /// <summary>
    /// Writes to Documents\Galvonia\SystemCenter\Logs\&lt;name&gt;. The previous file is kept once
    /// as &lt;name&gt;.old.
    /// </summary>
    internal class OwnLogging
    {
        private static OwnLogging instance = null;

        private StreamWriter tw = null;
        private string name = String.Empty;

        public OwnLogging(string name)
        {
            this.name = name;
            string logfolder = Support.SystemCenterInMyDocuments;    

            logfolder = Path.Combine(logfolder, "Logs");
            Directory.CreateDirectory(logfolder);
            logfolder = Path.Combine(logfolder, name);
            string logfolderold = logfolder + ".old";
            // The older .old copy must go first, because File.Move fails when its destination
            // already exists.
            if (File.Exists(logfolderold))
                File.Delete(logfolderold);
            if (File.Exists(logfolder))
                File.Move(logfolder, logfolder + ".old");
            // FileShare.Read lets other programs read the log while this writer keeps it open.
            FileStream fs = new FileStream(logfolder, FileMode.Create, FileAccess.Write, FileShare.Read);
            tw = new StreamWriter(fs);



        }

        ~OwnLogging()
        {
            instance = null;
        }
        internal static void CreateInstance(string name)
        {
            if (instance==null || instance.Name != name)
                instance = new OwnLogging(name);
        }
        internal static OwnLogging Instance
        {
            get
            {
                return instance;
            }
        }

        public string Name
        {
            get
            {
                return name;
            }
        }

        public void Debug(string text)
        {

            lock (tw)
            {
                tw.WriteLine(text);
                tw.Flush();
            }

        }
    }
}
