using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using GALVONIA.Utils.Statistics;
using GALVONIA.WelraNor.ProtocolLayer;
using EldaTor;
using Galvonia.DordaDex.GUI;
using Xunit;

namespace Tests.Radio
{
    /// <summary>
    /// DordaDex's join to the radio network: the EldaTor facade, set up as DordaDex's start does,
    /// connects through WelraNorFacade and the protocol layer to the radio-network stand-in on a
    /// pseudo-terminal linked as a serial port that Mono lists.
    /// </summary>
    public class NetworkTests : IDisposable
    {
        internal string Link = "/dev/ttyS57";
        private readonly EldaTor.EldaTor lib;
        private readonly List<string> events = new List<string>();
        internal StandIn network;

        public NetworkTests()
        {
            EldaTor.EldaTor._appSettings = ConfigurationManager.AppSettings.AllKeys.ToDictionary(k => k, k => ConfigurationManager.AppSettings[k]);
            EldaTor.EldaTor.setLogfilePath(Path.Combine(Path.GetTempPath(), "radio-logs"));
            lib = LibManager.getEldaTorInstance();
            lib.DeviceAppearedEvent += Appeared;
            lib.DeviceDisappearedEvent += Disappeared;
            lib.ConnectedToGalvoniaNetworkEvent += Connected;
            lib.setBaudRate(115200);
        }

        public void Dispose()
        {
            lib.disconnectFromOmanNetwork();
            lib.DeviceAppearedEvent -= Appeared;
            lib.DeviceDisappearedEvent -= Disappeared;
            lib.ConnectedToGalvoniaNetworkEvent -= Connected;
            if (network != null)
                network.Dispose();
            // the killed stand-in leaves its link to a pty that may be reused
            File.Delete(Link);
        }

        private void Appeared(object sender, DeviceEventArgs e)
        {
            lock (events)
                events.Add("appeared " + e.device.Devicetype + " " + e.device.Serialnumber);
        }

        private void Disappeared(object sender, DeviceEventArgs e)
        {
            lock (events)
                events.Add("disappeared " + e.device.Devicetype + " " + e.device.Serialnumber);
        }

        private void Connected(object sender, EventArgs e)
        {
            lock (events)
                events.Add("connected");
        }

        internal bool Seen(string line)
        {
            lock (events)
                return events.Contains(line);
        }

        /// <summary>Starts the stand-in and connects the facade to its port.</summary>
        internal void Connect(string arguments = "")
        {
            network = new StandIn("radio_network/radio_network.py", "--link " + Link + " " + arguments);
            lib.ComPort = Link;
            Assert.Equal(Link, lib.ComPort);
        }

        /// <summary>What the stand-in's device recorded of the host's telegrams: "number instruction data[ tag]".</summary>
        internal string[] Record(int serial)
        {
            string path = network.File(serial + ".txt");
            return File.Exists(path) ? File.ReadAllLines(path) : new string[0];
        }

        internal void Control(string command)
        {
            File.AppendAllText(network.File("control.txt"), command + "\n");
        }

        [Fact]
        public void TheRouterLogsInAndAppearsWithItsVersionThenDisconnects()
        {
            Connect("--version 2.7 --device OMB:50000 --off");
            Assert.True(StandIn.WaitFor(() => Seen("connected"), 20));
            Assert.True(StandIn.WaitFor(() => Seen("appeared ROUTER 60000"), 10));
            DeviceRouter router = (DeviceRouter)lib.router4serial(60000);
            Assert.True(StandIn.WaitFor(() => router.Version == "2.07", 10));

            lib.disconnectFromOmanNetwork();
            Assert.True(Seen("disappeared ROUTER 60000"));
        }

        [Fact]
        public void TheNetworkDevicesAndHandheldsAppearAndAHandheldThatPowersOffDisappears()
        {
            using (MainForm form = new MainForm(lib, new ServicePackageVersion()))
            {
                Connect("--device OMB:50000 --device OMT:5000:6.3 --device DON:10001:3.12 --device MAX:10002:4.2 --device LEO_2:10003:5.1");
                string[] expected = { "appeared OMB_SLAVE 50000", "appeared OMT 5000", "appeared DON 10001", "appeared MAX 10002", "appeared LEO_2 10003" };
                Assert.True(StandIn.WaitFor(() => expected.All(Seen), 20), string.Join(", ", events));
                // the OMT logs in before the router's scan lists it, so its version request reaches it
                Assert.True(StandIn.WaitFor(() => Row(form, 5000).Contains("6.03"), 10), string.Join(" ", Row(form, 5000)));
                Assert.Equal(new[] { "3.12", "4.2", "5.1" }, new[] { 10001, 10002, 10003 }.Select(s => lib.device4serial(s).Version));
                Assert.All(new[] { 10001, 10002, 10003 }, s => Assert.Equal(Device.Stati.normal, lib.device4serial(s).Status));

                Control("off 10001");
                Assert.True(StandIn.WaitFor(() => Seen("disappeared DON 10001"), 10));
                Assert.False(Seen("disappeared MAX 10002"));
                // DordaDex's list drops it, though the facade still holds it
                Assert.True(StandIn.WaitFor(() => !Listed(form).Contains("10001") && Listed(form).Contains("10002"), 5), string.Join(", ", Listed(form)));
            }
        }

        [Fact]
        public void ADonAMaxAndALeo2ShowTheirHomeScreens()
        {
            Connect("--device DON:10001 --device MAX:10002 --device LEO_2:10003");
            // the first screen telegram (0x10) of each: power-off allowed, touch reset, clear, window, ..., title
            string start = "1 10 1b281b801b97041b610000a0a01b43";
            Assert.True(StandIn.WaitFor(() => new[] { 10001, 10002, 10003 }.All(s => Record(s).Length > 0), 20));
            Assert.StartsWith(start, Record(10001)[0]);
            Assert.Contains(Hex("Don Menu"), Record(10001)[0]);
            // touch buttons 101, 104, 103 (1b 8e 03 id 48 text 00)
            Assert.Contains("1b8e036548" + Hex("Rangecheck") + "00", Record(10001)[0]);
            Assert.Contains("1b8e036848" + Hex("file fonts") + "00", Record(10001)[0]);
            Assert.Contains("1b8e036748" + Hex("quit") + "00", Record(10001)[0]);
            Assert.EndsWith("1b941b55ffff00", Record(10001)[0]);
            Assert.StartsWith(start, Record(10002)[0]);
            Assert.EndsWith(Hex("MAX Menu"), Record(10002)[0]);
            Assert.StartsWith(start, Record(10003)[0]);
            Assert.EndsWith(Hex("LEO 2 Menu"), Record(10003)[0]);
        }

        [Fact]
        public void ARouterCommandThatIsNotAcknowledgedIsRepeatedOnceThenGivenUp()
        {
            Connect("--device OMB:50000 --off");
            Assert.True(StandIn.WaitFor(() => lib.router4serial(60000) != null, 20));
            StatSubject<int, int> sendBuffer = StatManager<int, int>.GetManager(ProtocolFactory.STATISTIC_GROUP_KEY_SEND_BUF_SIZE)[60000];
            // right after a network inspection (70 81, every 3 s) has been answered, so none comes between
            int inspections = Record(60000).Count(l => l.Contains(" 70 81"));
            Assert.True(StandIn.WaitFor(() => Record(60000).Count(l => l.Contains(" 70 81")) > inspections && sendBuffer.Value == 0, 10));
            Control("noack 60000");
            Assert.True(StandIn.WaitFor(() => File.ReadAllText(network.File("radio.log")).Contains("command noack 60000"), 5));

            ((DeviceRouter)lib.router4serial(60000)).setLED(3);
            Assert.True(StandIn.WaitFor(() => Record(60000).Count(l => l.EndsWith(" 70 110300 noack")) == 2, 5));
            Thread.Sleep(2500);
            string[] led = Record(60000).Where(l => l.Contains(" 70 1103")).ToArray();
            Assert.Equal(2, led.Length);
            Assert.Equal(led[0], led[1]);

            Control("ack 60000");
            Assert.True(StandIn.WaitFor(() => sendBuffer.Value == 0, 10));
        }

        [Fact]
        public void ADisconnectWhileANetworkInspectionIsUnansweredEndsThoughACommandWaitsBehindIt()
        {
            Connect("--device OMB:50000 --off");
            Assert.True(StandIn.WaitFor(() => lib.router4serial(60000) != null, 20));
            Control("noack 60000");
            Assert.True(StandIn.WaitFor(() => File.ReadAllText(network.File("radio.log")).Contains("command noack 60000"), 5));
            // the next inspection stays unanswered, so the LED command waits behind it
            Assert.True(StandIn.WaitFor(() => Record(60000).Any(l => l.EndsWith(" 70 81 noack")), 10));
            ((DeviceRouter)lib.router4serial(60000)).setLED(3);

            Thread disconnect = new Thread(lib.disconnectFromOmanNetwork) { IsBackground = true };
            disconnect.Start();
            Assert.True(disconnect.Join(10000), "the disconnect hangs");
        }

        [Fact]
        public void ATelegramTheDeviceSendsAgainWithItsNumberIsHandledOnce()
        {
            Connect("--device MAX:10002");
            Assert.True(StandIn.WaitFor(() => Seen("appeared MAX 10002") && Record(10002).Length == 1, 20));
            Control("resend 10002");
            Control("off 10002");
            Assert.True(StandIn.WaitFor(() => Seen("disappeared MAX 10002"), 10));
            Thread.Sleep(1000);
            lock (events)
                Assert.Single(events, "appeared MAX 10002");
            Assert.Single(Record(10002));
        }

        /// <summary>The serials in DordaDex's list; the list is rebuilt on the stand-in's thread, so a read may meet it half done.</summary>
        private static string[] Listed(MainForm form)
        {
            try { return form.deviceList.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray(); }
            catch (SystemException) { return new string[0]; }
        }

        /// <summary>Opens DordaDex's window on a thread of its own, as its start does, and waits until it is shown.</summary>
        internal static MainForm Open(EldaTor.EldaTor lib)
        {
            MainForm form = null;
            Thread ui = new Thread(() => Application.Run(form = new MainForm(lib, new ServicePackageVersion())));
            ui.SetApartmentState(ApartmentState.STA);
            ui.IsBackground = true;
            ui.Start();
            Assert.True(StandIn.WaitFor(() => form != null && form.IsHandleCreated, 20));
            return form;
        }

        /// <summary>Runs an action on the window's thread when it is shown (else on this one).</summary>
        internal static T OnUi<T>(MainForm form, Func<T> action)
        {
            return form.InvokeRequired ? (T)form.Invoke(action) : action();
        }

        /// <summary>The cells of a device's row in DordaDex's list (empty when it is not listed).</summary>
        internal static string[] Row(MainForm form, int serial)
        {
            try { return OnUi(form, () => form.deviceList.Items.Cast<ListViewItem>().Where(i => i.Text == "" + serial).SelectMany(i => i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(c => c.Text)).ToArray()); }
            catch (SystemException) { return new string[0]; }
        }

        /// <summary>Selects the device's row in DordaDex's list.</summary>
        internal static void Select(MainForm form, int serial)
        {
            OnUi(form, () => form.deviceList.Items.Cast<ListViewItem>().Single(i => i.Text == "" + serial).Selected = true);
        }

        /// <summary>Clicks the window's button with the given text.</summary>
        internal static void Click(MainForm form, string text)
        {
            Button button = Buttons(form).Single(b => b.Text == text);
            OnUi(form, () => typeof(Control).GetMethod("OnClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(button, new object[] { EventArgs.Empty }));
        }

        private static IEnumerable<Button> Buttons(Control root)
        {
            return root.Controls.Cast<Control>().SelectMany(c => c is Button ? new[] { (Button)c } : Buttons(c));
        }

        internal static string Hex(string text)
        {
            return string.Concat(text.Select(c => ((int)c).ToString("x2")));
        }

        /// <summary>The lines of a file that the program may be appending to: read as a log viewer does,
        /// sharing write access (File.ReadAllLines would make the program's own append fail).</summary>
        internal static string[] Lines(string path)
        {
            if (!File.Exists(path))
                return new string[0];
            using (StreamReader reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                return reader.ReadToEnd().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
        }
    }
}
