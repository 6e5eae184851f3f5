/*
 * Hermes form showing a caption, the device status and a progress bar for a Sol device. The
 * constructor subscribes to the device's Connector, and OnLoad, run on the form's Load event,
 * creates the controls. Connector events arrive with the connector as sender and are handed to the
 * device's BeginInvoke with a null sender; that repeated call takes the null branch, updates the
 * control and transmits.
 */
using System;
using GALVONIA.WelraNor.Hermes;
using GALVONIA.WelraNor.Hermes.Forms;
using static GALVONIA.WelraNor.HermesManager;
using GALVONIA.WelraNor.Utils;


namespace EldaTor.States.Hermes
{
    class SolHome : Form
    {
        private Label _caption;
        private Label _status;
        private Device _eldaTorDevice;
        private ProgressBar _stateProgress;
        
        private PaintTouch _pt;

        public SolHome(Device dev) : base((IHermesDevice)dev.IDevice )
        {
            this.Load += OnLoad;
            _eldaTorDevice = dev;
            dev.Connector.MessageReceived += Connector_MessageReceived;
            dev.Connector.ProgressReceived += Connector_ProgressReceived;
        }

        private void OnLoad(object sender, System.EventArgs e)
        {
            int y = 20;
            int x = 31;

            _caption = new Label(this);
            _caption.Left = x;
            _caption.TextAlignment = HorizontalAlignment.CENTER;
            // Controls are inset by x on both sides, so their width is the form width less 62.
            _caption.Width = this.Width - x * 2;
            _caption.Top = y;
            _caption.Text = "Welcome to DordaDex";

            y = 375;
            _status = new Label(this);
            _status.Left = x;
            _status.Top = y;
            _status.Width = this.Width - x * 2;
            // The status is read once at load; later changes reach the label only through
            // Connector messages.
            _status.Text = "State: " + _eldaTorDevice.Status;

            y += 20;

            _stateProgress = new ProgressBar(this);
            _stateProgress.Left = x;
            _stateProgress.Top = y;
            _stateProgress.Width = this.Width - x * 2;
            _stateProgress.Height = 18;
            this.Style = "Service";
        }

        public void Connector_MessageReceived(Object sender, string msg)
        {
            if (sender != null)
            {
                this.Device.BeginInvoke(new Connector.MessageEventHandler(Connector_MessageReceived), null, msg);
            }
            else
            {
                _status.Text = msg;
                this.Device.Transmit();
            }
        }
        public void Connector_ProgressReceived(Object sender, int progress)
        {
            if (sender != null)
            {
                this.Device.BeginInvoke(new Connector.ProgressEventHandler(Connector_ProgressReceived), null, progress);
            }
            else
            {
                _stateProgress.Value = progress;
                // A progress of 0 hides the bar, so resetting progress to 0 also takes it off the
                // screen.
                _stateProgress.Visible = (progress == 0) ? false : true;
                Device.Transmit();
            }
        }
    }
}
