/*
 * Entry point of the WinForms tool: sets rescue.log as the log file, logs the start, enables
 * visual styles and runs MainForm's message loop until it closes.
 */
using System;
using System.Windows.Forms;
using AlroVo;

namespace AllaVik
{
    static class Program
    {
        /// <summary>
        /// der Haupteinstiegspunkt für die Anwendung.
        /// </summary>
        [STAThread]
        static void Main()
        {
            ZalmetroLog.SetLogFile("rescue.log");

            ZalmetroLog.WriteLine("AllaVik started");
            
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
        }
    }
}
