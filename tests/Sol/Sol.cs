using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Windows.Forms;
using EldaTor;
using Galvonia.DordaDex.GUI;
using Xunit;

namespace Tests.Sol
{
    /// <summary>
    /// DordaDex's join for the SOL jobs: the EldaTor facade set up as DordaDex's start does (settings from
    /// App.config, firmware and log folders, the LibManager instance, the catalogue), connected with port "none",
    /// and one SOL stand-in on loopback that has powered on; with a window, DordaDex's main window runs before the
    /// facade connects, as DordaDex starts, and lists the SOL selected.
    /// </summary>
    public abstract class Sol : IDisposable
    {
        internal readonly EldaTor.EldaTor lib;
        internal readonly StandIn sol;
        internal readonly Device device;
        internal readonly List<Device> disappeared = new List<Device>();
        protected readonly string firmware;
        private readonly int control;
        internal MainForm window;

        protected Sol(int serial, int control, string arguments = "", int hostPort = 0, bool withWindow = false)
        {
            this.control = control;
            EldaTor.EldaTor._appSettings = ConfigurationManager.AppSettings.AllKeys.ToDictionary(k => k, k => ConfigurationManager.AppSettings[k]);
            if (hostPort != 0)
                EldaTor.EldaTor._appSettings["HermesListenPort"] = hostPort.ToString();
            firmware = Path.Combine(Path.GetTempPath(), "dordadex-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(firmware, "SOL"));
            Firmware();
            EldaTor.EldaTor.setFirmwarePath(firmware);
            EldaTor.EldaTor.setLogfilePath(Path.Combine(firmware, "logs"));
            lib = LibManager.getEldaTorInstance();
            lib.readAvailableFWVersions();
            lib.DeviceDisappearedEvent += OnDisappeared;
            Device appeared = null;
            EldaTor.EldaTor.DeviceAppeared onAppeared = (s, e) => appeared = e.device;
            lib.DeviceAppearedEvent += onAppeared;
            if (withWindow)
                window = Tests.Radio.NetworkTests.Open(lib);
            lib.ComPort = EldaTor.EldaTor.NULLCOMPORT;
            sol = new StandIn("sol/sol.py", "--serial " + serial + " --control " + control + " --host-port "
                + EldaTor.EldaTor._appSettings["HermesListenPort"] + " --folder files --record record.txt " + arguments);
            Assert.True(StandIn.WaitFor(() => appeared != null, 20), "the SOL did not appear");
            lib.DeviceAppearedEvent -= onAppeared;
            device = appeared;
            if (withWindow)
                window.Invoke(new MethodInvoker(() => { window.ShowDevices(); window.deviceList.Items.Cast<ListViewItem>().Single(i => i.Tag == device).Selected = true; }));
        }

        /// <summary>The lines of the window's text box.</summary>
        internal string[] Shown()
        {
            return (string[])window.Invoke(new Func<string[]>(() => window.textBox.Lines));
        }

        /// <summary>Writes the firmware folder's files before the catalogue is read.</summary>
        protected virtual void Firmware()
        {
        }

        private void OnDisappeared(object sender, DeviceEventArgs e)
        {
            lock (disappeared)
                disappeared.Add(e.device);
        }

        /// <summary>One line to the stand-in's control channel; returns its answer.</summary>
        internal string Control(string line)
        {
            return Control(control, line);
        }

        internal static string Control(int control, string line)
        {
            using (TcpClient client = new TcpClient("127.0.0.1", control))
            using (StreamReader reader = new StreamReader(client.GetStream()))
            {
                byte[] data = System.Text.Encoding.ASCII.GetBytes(line + "\n");
                client.GetStream().Write(data, 0, data.Length);
                return reader.ReadLine();
            }
        }

        /// <summary>The blocks the stand-in received: "service address hexdata" lines.</summary>
        internal string[] Record()
        {
            return Record(sol);
        }

        internal static string[] Record(StandIn sol)
        {
            using (FileStream f = new FileStream(sol.File("record.txt"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                return new StreamReader(f).ReadToEnd().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
        }

        internal static string Hex(string text)
        {
            return BitConverter.ToString(System.Text.Encoding.ASCII.GetBytes(text)).Replace("-", "").ToLowerInvariant();
        }

        public void Dispose()
        {
            lib.DeviceDisappearedEvent -= OnDisappeared;
            if (window != null)
                window.Invoke(new MethodInvoker(window.Close));
            lib.disconnectFromOmanNetwork();
            sol.Dispose();
            Directory.Delete(firmware, true);
        }
    }
}
