/*
 * Builds the DordaDex main window and connects each control to the EldaTor facade. The constructor
 * fills the setting boxes from the facade, builds four button rows with the Button, Label and Row
 * helpers, and subscribes to the facade's events. Each handler passes its work through OnUi, which
 * moves it onto the window's thread. OnUi and every button call Run, which turns an exception into
 * text in the state line. The device list is rebuilt by ShowDevices from the appeared list, the
 * facade's own devices and the gone set. Buttons that act on one device take the first selected
 * router or handheld, and an empty selection ends up as a message through Run.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using EldaTor;

namespace Galvonia.DordaDex.GUI
{
    /// <summary>
    /// The DordaDex main window: connection, settings and device list of the EldaTor facade, and
    /// one button per job on the selected devices. Facade events arrive on driver threads and are
    /// handled on the window's thread.
    /// </summary>
    internal class MainForm : Form
    {
        /// <summary>
        /// The facade that all handlers and buttons call, as passed to the constructor.
        /// </summary>
        internal readonly EldaTor.EldaTor lib;
        /// <summary>
        /// Devices reported by DeviceAppearedEvent. Appeared adds a device each time it is
        /// reported, and the Union in ShowDevices lists it only once.
        /// </summary>
        private readonly List<Device> appeared = new List<Device>();
        /// <summary>
        /// Devices to hide from the list, including those the facade's getDevices still returns. A
        /// device leaves this set when it appears again or reports a state change.
        /// </summary>
        private readonly HashSet<Device> gone = new HashSet<Device>();
        /// <summary>
        /// Copied from ShutdownAllowedStateChangedEvent's PreventShutdown; while true, FormClosing
        /// cancels the close.
        /// </summary>
        private bool updateRunning;

        internal readonly ComboBox portBox = new ComboBox { Width = 110 };
        internal readonly ComboBox baudBox = new ComboBox { Width = 80, DropDownStyle = ComboBoxStyle.DropDownList };
        internal readonly ComboBox codepageBox = new ComboBox { Width = 130, DropDownStyle = ComboBoxStyle.DropDownList };
        internal readonly ComboBox channelBox = new ComboBox { Width = 90, DropDownStyle = ComboBoxStyle.DropDownList, FormattingEnabled = true };
        internal readonly CheckBox forceBox = new CheckBox { Text = "Force firmware update", AutoSize = true };
        internal readonly CheckBox designerBox = new CheckBox { Text = "Menu-card designer", AutoSize = true };
        internal readonly TextBox blyBox = new TextBox { Width = 180, ReadOnly = true };
        internal readonly TextBox imageABox = new TextBox { Width = 180, ReadOnly = true };
        internal readonly TextBox imageBBox = new TextBox { Width = 180, ReadOnly = true };
        internal readonly TextBox licenceBox = new TextBox { Width = 120 };
        /// <summary>
        /// The maximum of 255 keeps the value inside the byte range that byte.Parse needs for "Set
        /// LED".
        /// </summary>
        internal readonly NumericUpDown ledBox = new NumericUpDown { Width = 45, Maximum = 255 };
        internal readonly TextBox logDirsBox = new TextBox { Width = 100 };
        internal readonly TextBox targetBox = new TextBox { Width = 100 };
        /// <summary>
        /// Shared key=value area: Status and Read setup write into it, and Write setup reads its
        /// lines back.
        /// </summary>
        internal readonly TextBox textBox = new TextBox { Dock = DockStyle.Right, Width = 260, Multiline = true, ScrollBars = ScrollBars.Both, WordWrap = false };
        internal readonly ListView deviceList = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, HideSelection = false };
        internal readonly Label stateLabel = new Label { Dock = DockStyle.Bottom, Height = 22, BorderStyle = BorderStyle.Fixed3D };

        public MainForm(EldaTor.EldaTor lib, IVersionProvider version)
        {
            this.lib = lib;
            Text = "DordaDex " + version.GetVersion();
            Width = 1200;
            Height = 600;

            portBox.Items.AddRange(EldaTor.EldaTor.getAvailableCOMPorts(true));
            // Selects the last port offered; with no ports the index becomes -1 and nothing is
            // selected.
            portBox.SelectedIndex = portBox.Items.Count - 1;
            baudBox.Items.AddRange(lib.getAvailableBaudrates().Cast<object>().ToArray());
            // The baud handler is attached only after this initial selection, so the facade is set
            // explicitly on the next line to match the box.
            baudBox.SelectedItem = 115200;
            lib.setBaudRate(115200);
            // Wrapped in Run so that a rate the facade throws on is shown in the state line.
            baudBox.SelectedIndexChanged += (s, e) => Run(() => lib.setBaudRate((int)baudBox.SelectedItem));
            codepageBox.Items.AddRange(Enum.GetValues(typeof(EldaTor.EldaTor.Codepages)).Cast<object>().ToArray());
            codepageBox.SelectedItem = lib.Codepage;
            codepageBox.SelectedIndexChanged += (s, e) => lib.Codepage = (EldaTor.EldaTor.Codepages)codepageBox.SelectedItem;
            forceBox.Checked = EldaTor.EldaTor.isFirmwareUpdateForceMode();
            forceBox.CheckedChanged += (s, e) => EldaTor.EldaTor.setFirmwareUpdateForceMode(forceBox.Checked);
            designerBox.Checked = lib.MenuCardDesignerMode;
            designerBox.CheckedChanged += (s, e) => lib.MenuCardDesignerMode = designerBox.Checked;
            channelBox.Items.AddRange(lib.getAvailableChannels().ToArray());
            // Shows each channel's text with its EU status, e.g. a channel allowed in the EU is
            // shown as its name followed by " (EU)".
            channelBox.Format += (s, e) => e.Value = e.ListItem + (((Channel)e.ListItem).ChannelAllowedWithinEuropeanUnion ? " (EU)" : " (not EU)");
            // Eleven columns; their order must match the eleven strings ShowDevices puts into each
            // item.
            foreach (string column in new[] { "Serial", "Type", "Status", "Progress", "Version", "Newer version", "Connection", "Channel", "ID code", "Demo", "Info" })
                deviceList.Columns.Add(column, 95);

            // Connect takes portBox.Text, so a port name typed into the editable box is passed as
            // well as a listed one.
            FlowLayoutPanel connection = Row(Label("Port"), portBox, Label("Baud"), baudBox,
                Button("Connect", () => Connect(portBox.Text)), Button("Disconnect", () => { lib.disconnectFromOmanNetwork(); stateLabel.Text = "Disconnected"; }),
                Label("Codepage"), codepageBox, forceBox, designerBox);
            // The image buttons keep the previous facade value when the dialog is cancelled (Pick
            // returns null), and the text box shows whatever the facade holds.
            FlowLayoutPanel files = Row(Label("BLY menu card"), blyBox, Button("...", () => { ClassicFWUpdater.BLYFileName = Pick(); blyBox.Text = ClassicFWUpdater.BLYFileName; }),
                Label("Printer image A"), imageABox, Button("...", () => imageABox.Text = EldaTor.EldaTor.printerImageA = Pick() ?? EldaTor.EldaTor.printerImageA),
                Label("B"), imageBBox, Button("...", () => imageBBox.Text = EldaTor.EldaTor.printerImageB = Pick() ?? EldaTor.EldaTor.printerImageB),
                Button("Belt printer test", () => lib.beltPrinterTest()));
            // "Update firmware" passes every selected device, while the other router buttons act
            // on the first selected router only.
            FlowLayoutPanel network = Row(Label("Network devices:"),
                Button("Update firmware", () => lib.updateNetworkDevices(Selected<Device>())),
                channelBox, Button("Set RF channel", () => lib.tryToSetRFChannelNumber(Router(), ((Channel)channelBox.SelectedItem).ChannelNumber)),
                licenceBox, Button("Download licence key", DownloadLicence),
                Button("Request ID code", () => Router().requestIDCode()),
                Button("Demo on", () => Router().setDemoMode(true)), Button("Demo off", () => Router().setDemoMode(false)),
                ledBox, Button("Set LED", () => Router().setLED(byte.Parse(ledBox.Text))),
                Button("Cable test", () => lib.cableTest()));
            // Log folders are comma-separated with empty entries dropped, e.g. "a,,b" gives a and
            // b. Read setup captures the device before sending the request, so the reply is shown
            // for that device even if the selection changes. A null event argument means the setup
            // arrived; otherwise the timeout text is shown. Write setup keeps lines containing '='
            // and maps the text before the first '=' to the text up to a second one, e.g.
            // "Port=80" gives Port and 80. A duplicate key makes ToDictionary throw, and Run shows
            // that.
            FlowLayoutPanel sol = Row(Label("SOL:"), Label("log folders"), logDirsBox,
                Button("Download log", () => { StringCollection dirs = new StringCollection(); dirs.AddRange(logDirsBox.Text.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)); Handheld().logFileDownload(dirs); }),
                Button("Status", () => Handheld().requestHermesStatus2((s, e) => OnUi(() => textBox.Lines = e.Args.Select(p => p.Key + "=" + p.Value).ToArray()))),
                Button("Read setup", () => { Device dev = Handheld(); dev.requestFHermesSetup2((s, e) => OnUi(() => { if (e == null) ShowSetup(dev); else textBox.Lines = new[] { "timeout=" + e.Args }; })); }),
                Button("Write setup", () => Handheld().writeHermesSetup(textBox.Lines.Where(l => l.Contains("=")).ToDictionary(l => l.Split('=')[0], l => l.Split('=')[1]))),
                Label("target"), targetBox, Button("Upload file", UploadFile),
                Button("Update firmware", UpdateSolFirmware));

            // Docking runs from the last added control back, so the connection row ends up at the
            // very top with the other rows below it. The Fill list, added first, takes the space
            // that is left.
            Controls.Add(deviceList);
            Controls.Add(textBox);
            Controls.Add(stateLabel);
            Controls.Add(sol);
            Controls.Add(network);
            Controls.Add(files);
            Controls.Add(connection);

            // Facade events come from driver threads, so each handler goes through OnUi.
            lib.ConnectingToGalvoniaNetworkEvent += (s, e) => OnUi(() => stateLabel.Text = "Connecting to " + lib.ComPort);
            lib.ConnectedToGalvoniaNetworkEvent += (s, e) => OnUi(() => stateLabel.Text = "Connected to the Galvonia network on " + lib.ComPort);
            lib.DeviceAppearedEvent += (s, e) => OnUi(() => { Appeared(e.device); ShowDevices(); });
            // Putting the device in gone also hides it when the facade's getDevices still returns
            // it.
            lib.DeviceDisappearedEvent += (s, e) => OnUi(() => { appeared.Remove(e.device); gone.Add(e.device); ShowDevices(); });
            // a device that reports a state is there, e.g. a DON updating as it powers on after a power-off
            lib.StateChangedEvent += (s, e) => OnUi(() => { gone.Remove(e.device); ShowDevices(); });
            lib.ProgressChangedEvent += (s, e) => OnUi(ShowDevices);
            lib.StateAdditionalInfoChangedEvent += (s, e) => OnUi(ShowDevices);
            lib.BLYUploadedEvent += (s, e) => OnUi(() => stateLabel.Text = "Menu card uploaded to " + e.device.Serialnumber);
            lib.CableTestFinishedEvent += (s, e) => OnUi(() => stateLabel.Text = "Cable test finished on " + ((Device)s).Serialnumber);
            lib.ShutdownAllowedStateChangedEvent += (s, e) => OnUi(() => updateRunning = e.PreventShutdown);
            FormClosing += (s, e) =>
            {
                // The close is refused for as long as the facade reports that shutdown must be
                // prevented.
                e.Cancel = updateRunning;
                if (updateRunning)
                    stateLabel.Text = "A firmware update is running: DordaDex stays open until it ends";
            };
        }

        /// <summary>
        /// The facade's ComPort setter takes only a name from getAvailableCOMPorts(true) and then
        /// reconnects; any other name it refuses by keeping the port it had.
        /// </summary>
        internal void Connect(string port)
        {
            lib.ComPort = port;
            // Reading ComPort back tells whether the setter took the name or kept the old port.
            if (lib.ComPort == port)
                stateLabel.Text = "Opened " + port + (port == EldaTor.EldaTor.NULLCOMPORT ? " (Ethernet only)" : "");
            else
                stateLabel.Text = "Port " + port + " refused: the facade accepts only " + string.Join(", ", EldaTor.EldaTor.getAvailableCOMPorts(true));
            ShowDevices();
        }

        private void Appeared(Device dev)
        {
            appeared.Add(dev);
            // A device that appears again is no longer hidden.
            gone.Remove(dev);
            // Only routers raise ID code, licence and device-limit events, and each of them is
            // subscribed here.
            DeviceRouter router = dev as DeviceRouter;
            if (router != null)
            {
                router.IDCodeAvailableEvent += (s, e) => OnUi(ShowDevices);
                router.LicenseUpdated += (s, e) => OnUi(() => { stateLabel.Text = "Licence updated on " + router.Serialnumber; ShowDevices(); });
                router.MaxNumberOfChildDevicesChanged += (s, e) => OnUi(() => stateLabel.Text = router.Serialnumber + " allows " + e.Args + " devices");
            }
        }

        /// <summary>
        /// Lists the devices that appeared and the handhelds the facade holds, less those that disappeared.
        /// </summary>
        internal void ShowDevices()
        {
            // The selection is saved because Items.Clear drops it. It is restored below by
            // matching each item's Tag.
            List<Device> selected = Selected<Device>();
            // BeginUpdate and EndUpdate suppress redrawing while the whole list is rebuilt.
            deviceList.BeginUpdate();
            deviceList.Items.Clear();
            // Order: devices in appearance order first, then any facade devices not yet listed,
            // minus the hidden ones.
            foreach (Device dev in appeared.Union(lib.getDevices()).Except(gone))
            {
                DeviceRouter router = dev as DeviceRouter;
                ListViewItem item = new ListViewItem(new[] { "" + dev.Serialnumber, "" + dev.Devicetype, "" + dev.Status, "" + dev.Progress,
                    "" + dev.Version, "" + dev.NewerFirmwareVersion, "" + dev.ConnectionType,
                    router == null ? "" : "" + router.Channel, router == null ? "" : router.InternalId,
                    router == null || router.InternalId == "" ? "" : router.isDemoMode() ? "on, time " + router.DemoTime : "off", "" + dev.StatusAdditionalInfo });
                item.Tag = dev;
                item.Selected = selected.Contains(dev);
                deviceList.Items.Add(item);
            }
            deviceList.EndUpdate();
        }

        private void DownloadLicence()
        {
            // Router throws when no router is selected; the button's Run shows that.
            DeviceRouter router = Router();
            if (!router.isValidLicenseKey(licenceBox.Text))
                throw new ArgumentException("Licence key not valid: " + licenceBox.Text);
            // The key is checked first, then each character is converted with DeviceRouter.Asc
            // before the download.
            router.LicenseKey = licenceBox.Text.Select(DeviceRouter.Asc).ToArray();
            router.downloadLicenceKey();
        }

        private void ShowSetup(Device dev)
        {
            // Writes the setup in the same key=value form that Write setup parses back.
            textBox.Lines = new[] { dev.IpAddress.Key + "=" + dev.IpAddress.Value, dev.SubnetMask.Key + "=" + dev.SubnetMask.Value,
                dev.Channel.Key + "=" + dev.Channel.Value, dev.Hostname.Key + "=" + dev.Hostname.Value,
                dev.DHCP.Key + "=" + dev.DHCP.Value, dev.Port.Key + "=" + dev.Port.Value };
        }

        private void UploadFile()
        {
            // The handheld is resolved before the dialog, so no file is asked for when none is
            // selected.
            Device dev = Handheld();
            string file = Pick();
            if (file != null)
                new FileUploader(dev, File.OpenRead(file), targetBox.Text).start();
        }

        /// <summary>
        /// Sends the SOL image named by updateable_SOL_image under its own file name when it is newer
        /// than the device's (or in force mode); the device restarts after the upload.
        /// </summary>
        private void UpdateSolFirmware()
        {
            Device dev = Handheld();
            if (!HermesFWUploader.HermesFWVersion.hasNewerVersion(dev))
            {
                stateLabel.Text = dev.Serialnumber + " has " + dev.Version + ": no newer image (force mode sends it anyway)";
                return;
            }
            // Only the archive's file name is passed, without its folder.
            dev.fwUpdater = new HermesFWUploader(dev, Path.GetFileName(lib.getHermesArchiveFileName()));
            dev.fwUpdater.rebootDeviceAfterUpload = true;
            dev.fwUpdater.start();
        }

        private List<T> Selected<T>() where T : Device
        {
            // Each item's Tag holds its device (set in ShowDevices); OfType keeps the selected
            // devices of type T.
            return deviceList.SelectedItems.Cast<ListViewItem>().Select(i => i.Tag).OfType<T>().ToList();
        }

        private DeviceRouter Router()
        {
            // First throws on an empty selection, and the calling button's Run turns that into the
            // state-line message.
            return Selected<DeviceRouter>().First();
        }

        private Device Handheld()
        {
            // The first selected device that is not a router; throws when there is none.
            return Selected<Device>().First(d => !(d is DeviceRouter));
        }

        private string Pick()
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
                return dialog.ShowDialog(this) == DialogResult.OK ? dialog.FileName : null;
        }

        /// <summary>
        /// Runs an action of the window; what it throws is shown in the state line.
        /// </summary>
        private void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                stateLabel.Text = ex.Message;
            }
        }

        /// <summary>
        /// Runs a facade event's work on the window's thread; the handlers stay on the facade's one
        /// instance after the window is gone, and then do nothing.
        /// </summary>
        private void OnUi(Action action)
        {
            // Handlers stay subscribed after the window closes, so work for a disposed window is
            // dropped here.
            if (IsDisposed)
                return;
            if (InvokeRequired)
                BeginInvoke(new MethodInvoker(() => Run(action)));
            else
                Run(action);
        }

        private Button Button(string text, Action action)
        {
            Button button = new Button { Text = text, AutoSize = true };
            button.Click += (s, e) => Run(action);
            return button;
        }

        private static Label Label(string text)
        {
            // The 6-pixel top padding moves the text down so it sits level with the boxes beside
            // it.
            return new Label { Text = text, AutoSize = true, Padding = new Padding(0, 6, 0, 0) };
        }

        private static FlowLayoutPanel Row(params Control[] controls)
        {
            // Each row docks to the top and wraps its controls when the window is narrow.
            FlowLayoutPanel row = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true, WrapContents = true };
            row.Controls.AddRange(controls);
            return row;
        }
    }
}
