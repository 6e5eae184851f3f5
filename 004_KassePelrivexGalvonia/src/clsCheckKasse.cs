/*
 * Launches kassa.exe for a workstation, but only after that workstation's prstart.bew file opens
 * for reading and writing. Which exe and arguments are used depends on whether c:\wkckasse exists.
 * The working directory is pointed at the register path for the launch and then set back to
 * clsVariablen.Path.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;
using KassePelrivexGalvonia;

namespace KassePelrivexGalvonia
{
    class clsCheckKasse
    {
        public static void StartKasseIfNotRunning(string ws)
        {
            string fullname = string.Empty;
            fullname = clsVariablen.GetPathOfWS(ws) + "prstart.bew";
            string filename = clsVariablen.GetPathOfKasse(false) + "kassa.exe";

            try
            {
                // The file is opened only as a probe and closed at once. A missing or unopenable
                // file throws an IOException, including FileNotFoundException, which the empty
                // catch swallows, so nothing starts.
                FileStream fs = File.Open(fullname, FileMode.Open, FileAccess.ReadWrite);
                fs.Close();

                if(Directory.Exists("c:\\wkckasse"))
                {
                    System.Environment.CurrentDirectory = clsVariablen.GetPathOfKasse(true);
                    filename = "c:\\wkckasse\\kassa.exe";
                    // The folder path follows the workstation as a second argument, e.g. ws "3"
                    // gives "3 c:\wkckasse".
                    Process.Start(filename, ws + " c:\\wkckasse");

                    System.Environment.CurrentDirectory = clsVariablen.Path;
                }
                else
                {
                    System.Environment.CurrentDirectory = clsVariablen.GetPathOfKasse(true);
                    Process.Start(filename, ws);

                    System.Environment.CurrentDirectory = clsVariablen.Path;
                }

            }
            catch (IOException)
            {
            }
            catch (Exception ex)
            {
                WriteLog.OnLogFileEvent(new object(), new LogFileArgs(ex, "StartKasseIfNotRunning", ex.Message, "clsCheckKasse"));
            }
        }
   }
}
