/*
 * Is the rescue tool's single window. It opens the serial port, subscribes to the ZalmetroProtocol
 * singleton's events and shows the device type, state and flash progress. Protocol events are
 * marshalled onto the window thread before any control is touched. The PreventShutdownChanged flag
 * is shared state: it disables Close and Start over and cancels closing while set, and it is
 * cleared on abort, on finish and by StartOver. StartOver must attach to the new protocol
 * instance, because handlers on the deleted one would never fire again.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.IO.Ports;
using System.Reflection;
using System.Windows.Forms;
using AlroVo;

namespace AllaVik
{
    /// <summary>
    /// AllaVik's main window: opens the serial port, shows the device found in its boot loader, the
    /// protocol state and the flash progress, and refuses to close while a flash runs.
    /// </summary>
    internal class MainForm : Form
    {
        internal readonly ComboBox portBox = new ComboBox();
        internal readonly Button openButton = new Button();
        internal readonly Button closeButton = new Button();
        internal readonly Button restartButton = new Button();
        internal readonly Label stateLabel = new Label();
        internal readonly ProgressBar progressBar = new ProgressBar();

        public MainForm()
        {
            string title, version, copyright, welraNorVersion, company;
            // Only title and version are used, for the caption.
            AssemblyData.GetData(Assembly.GetExecutingAssembly(), null, "", out title, out version, out copyright, out welraNorVersion, out company);
            Text = title + " " + version;
            ClientSize = new System.Drawing.Size(420, 130);

            // Mono lists only ttyS*, ttyUSB* and ttyACM*: the box also takes a typed port name.
            string[] ports = SerialPort.GetPortNames();
            Array.Sort(ports, new COMPortsComparer());
            portBox.Items.AddRange(ports);
            if (ports.Length > 0)
                portBox.SelectedIndex = 0;
            portBox.SetBounds(10, 10, 180, 24);
            openButton.Text = "Open";
            openButton.SetBounds(200, 9, 65, 26);
            // Reads Text rather than SelectedItem, so a typed port name is opened as well.
            openButton.Click += delegate { OpenPort(portBox.Text); };
            closeButton.Text = "Close";
            closeButton.SetBounds(270, 9, 65, 26);
            // Only closes the port; the protocol and its state are kept, unlike StartOver.
            closeButton.Click += delegate { Rs232.Close(); stateLabel.Text = "port closed"; };
            restartButton.Text = "Start over";
            restartButton.SetBounds(340, 9, 75, 26);
            restartButton.Click += delegate { StartOver(); };
            stateLabel.SetBounds(10, 45, 400, 40);
            progressBar.SetBounds(10, 90, 400, 24);
            Controls.AddRange(new Control[] { portBox, openButton, closeButton, restartButton, stateLabel, progressBar });

            // Keeps the Close and Start over buttons disabled while the flag is set.
            PreventShutdownChanged.getInstance().PropertyChanged += preventShutdown_PropertyChanged;
            AttachProtocol();
        }

        internal void OpenPort(string name)
        {
            // Any open port is closed first, then the new one is set up at 115200 baud, 8N1.
            Rs232.Close();
            SerialPort port = new SerialPort(name, 115200, Parity.None, 8, StopBits.One);
            Rs232.ComPort = port;
            // Opening counts as successful only when Rs232.ComPort reads back the same object;
            // otherwise Rs232.lastError is shown.
            stateLabel.Text = Rs232.ComPort == port ? name + " open, waiting for a boot request" : Rs232.lastError;
        }

        /// <summary>
        /// After a flash or an abort the protocol and its queue are dropped (which closes the port)
        /// and a new protocol is listened to; the port must be opened again.
        /// </summary>
        internal void StartOver()
        {
            ZalmetroProtocol.DeleteInstance();
            // Clearing the flag re-enables the buttons and closing.
            PreventShutdownChanged.getInstance().PreventShutdown = false;
            progressBar.Value = 0;
            stateLabel.Text = "port closed: open a port to start over";
            // Subscribes to the instance that getInstance now returns.
            AttachProtocol();
        }

        private void AttachProtocol()
        {
            ZalmetroProtocol protocol = ZalmetroProtocol.getInstance();
            protocol.DeviceTypeDeterminedEvent += protocol_DeviceTypeDetermined;
            protocol.ProtocolStateChangedEvent += protocol_ProtocolStateChanged;
            protocol.FirmwareProgressChangedEvent += protocol_FirmwareProgressChanged;
        }

        // The protocol's events come on the serial or timer thread: each is handed to the window's.
        private void OnWindowThread(MethodInvoker action)
        {
            // Before the handle exists, BeginInvoke would throw, so the action runs on the calling
            // thread.
            if (IsHandleCreated)
                BeginInvoke(action);
            else
                action();
        }

        private void protocol_DeviceTypeDetermined(object sender, DeviceTypeDeterminedEventArgs e)
        {
            OnWindowThread(delegate
            {
                switch (e.Result)
                {
                    case DeviceTypeDeterminedError.UnknownDevicetype:
                        // For this result the sender is the boot telegram, which carries the
                        // serial number.
                        stateLabel.Text = "unknown device " + ((Telegram)sender).SerialNumber;
                        break;
                    case DeviceTypeDeterminedError.OMB:
                        stateLabel.Text = "old OMB: it cannot be rescued";
                        break;
                    case DeviceTypeDeterminedError.NewOMB2WithIncompatibleFirmware:
                        stateLabel.Text = "OMB2 with incompatible firmware";
                        break;
                    default:
                        stateLabel.Text = Describe(ZalmetroProtocol.getInstance().Iupdateable) + " found";
                        break;
                }
            });
        }

        private void protocol_ProtocolStateChanged(object sender, EventArgs e)
        {
            ZalmetroProtocol protocol = (ZalmetroProtocol)sender;
            OnWindowThread(delegate
            {
                // a device whose firmware file is missing is sent nothing and aborted when the queue times out
                IUpdateable device = protocol.Iupdateable;
                // Missing is set only when a path is configured but no file exists there. An empty
                // path (no setting) leaves it null, so the normal text is shown.
                string missing = device != null && device.AbsolutePath != "" && !File.Exists(device.AbsolutePath) ? "no firmware for " + Describe(device) + ": " + device.AbsolutePath + " is missing" : null;
                // Only aborted and boot_req_acked change the label; other states leave it as it
                // is.
                if (protocol.CurrentState == ZalmetroProtocol.States.aborted)
                {
                    stateLabel.Text = "aborted: " + (missing ?? "the device does not answer");
                    PreventShutdownChanged.getInstance().PreventShutdown = false;
                }
                else if (protocol.CurrentState == ZalmetroProtocol.States.boot_req_acked)
                    stateLabel.Text = missing ?? Describe(device) + " flashing";
            });
        }

        // the device being rescued: its kind and serial number
        private static string Describe(IUpdateable device)
        {
            return device.GetType().Name + " " + device.SerialNumber;
        }

        private void protocol_FirmwareProgressChanged(object sender, EventArgs e)
        {
            ZalmetroProgress progress = ((ZalmetroProtocol)sender).Progress;
            OnWindowThread(delegate
            {
                // CalcProgress is scaled by the bar's Maximum, so 0.37 with the default Maximum of
                // 100 gives 37.
                progressBar.Value = (int)(progress.CalcProgress * progressBar.Maximum);
                // The flash counts as finished only when the sent count equals the total exactly.
                if (progress.Sent == progress.Total_count_of_telegrams)
                {
                    stateLabel.Text = "finished: " + progress.Sent + " telegrams sent";
                    PreventShutdownChanged.getInstance().PreventShutdown = false;
                }
            });
        }

        private void preventShutdown_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            closeButton.Enabled = restartButton.Enabled = !PreventShutdownChanged.getInstance().PreventShutdown;
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Closing and system shutdown are refused while a flash runs.
            if (PreventShutdownChanged.getInstance().PreventShutdown)
            {
                // Cancel is set before the base call, so FormClosing subscribers already see the
                // refusal.
                e.Cancel = true;
                stateLabel.Text = "a flash is running: closing is refused";
            }
            base.OnFormClosing(e);
        }
    }
}
