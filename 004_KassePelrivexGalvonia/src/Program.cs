using System;
using System.Windows.Forms;

namespace KassePelrivexGalvonia
{
    internal static class Program
    {
        /// <summary>
        /// Starts the bridge; the INI file is the first argument, or Galvonia.ini beside the program.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.Run(args.Length > 0 ? new frmOM(args[0]) : new frmOM());
        }
    }
}
