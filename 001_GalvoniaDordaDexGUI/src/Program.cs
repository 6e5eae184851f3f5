/*
 * Prepares the facade from the application settings, shows the main window until it is closed,
 * then disconnects the facade. Folder places each configured folder name under the user's Personal
 * folder, below Galvonia\DordaDex.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using EldaTor;

namespace Galvonia.DordaDex.GUI
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            EldaTor.EldaTor lib = Setup();
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm(lib, new ServicePackageVersion()));
            // Runs after Application.Run returns, that is, once the main window has closed.
            lib.disconnectFromOmanNetwork();
        }

        /// <summary>
        /// Prepares the facade in the order it needs: settings, firmware and log folders, the one
        /// instance the devices look up, codepage and designer mode, then the firmware catalogue.
        /// </summary>
        internal static EldaTor.EldaTor Setup()
        {
            // Copies all app settings into the facade; a key missing later makes a lookup throw.
            EldaTor.EldaTor._appSettings = ConfigurationManager.AppSettings.AllKeys.ToDictionary(k => k, k => ConfigurationManager.AppSettings[k]);
            string firmware = Folder("FirmwareFolder");
            // The firmware folder is created before the facade is pointed at it.
            Directory.CreateDirectory(firmware);
            EldaTor.EldaTor.setFirmwarePath(firmware);
            EldaTor.EldaTor.setLogfilePath(Folder("LogFolder"));
            EldaTor.EldaTor lib = LibManager.getEldaTorInstance();
            // The configured name must match a Codepages member exactly; anything else makes
            // Enum.Parse throw.
            lib.Codepage = (EldaTor.EldaTor.Codepages)Enum.Parse(typeof(EldaTor.EldaTor.Codepages), EldaTor.EldaTor._appSettings["Codepage"]);
            lib.MenuCardDesignerMode = bool.Parse(EldaTor.EldaTor._appSettings["MenuCardDesignerMode"]);
            lib.readAvailableFWVersions();
            return lib;
        }

        private static string Folder(string key)
        {
            // E.g. the value "Firmware" gives Documents\Galvonia\DordaDex\Firmware; a rooted value
            // replaces the whole path.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Galvonia", "DordaDex", EldaTor.EldaTor._appSettings[key]);
        }
    }
}
