using System;
using System.Collections.Generic;
using GALVONIA.WelraNor.Hermes;
using GALVONIA.WelraNor.Hermes.Diagnostics;
using GALVONIA.WelraNor.Hermes.Forms;

namespace EldaTor.States.Hermes
{
    /// <summary>
    /// Range check of a SOL on the radio network, as DonRangecheck does it for the DON: one
    /// diagnostics echo after the other; each reply counts a round trip, is written to the range
    /// log and shown on the screen; Progress is minus ten times the round trips per second. The
    /// "Rangecheck End" button ends it and opens SolHome.
    /// </summary>
    class SolRangecheck : Form
    {
        private Device _eldaTorDevice;
        private Label _counter;
        private Button _btnEnd;
        private int _cnt;
        private DateTime _start;
        private bool _abort;

        public SolRangecheck(Device dev) : base((IHermesDevice)dev.IDevice)
        {
            _eldaTorDevice = dev;
            this.Load += OnLoad;
        }

        private IDiagnostics Diagnostics
        {
            get { return ((GALVONIA.WelraNor.Devices.Hermes.HermesDevice)Device).Diagnostics; }
        }

        private void OnLoad(object sender, EventArgs e)
        {
            try
            {
                _eldaTorDevice.Status = global::EldaTor.Device.Stati.rangechecking;
            }
            catch (Exception ex)
            {
                Logger.log(Logger.Type.Statechange, "Could not change state: " + ex.ToString());
                return;
            }
            int x = 31;
            _counter = new Label(this);
            _counter.Left = x;
            _counter.Top = 20;
            _counter.Width = this.Width - x * 2;
            _counter.Text = "0";

            _btnEnd = new Button(this);
            _btnEnd.Left = x;
            _btnEnd.Top = 100;
            _btnEnd.Width = this.Width - x * 2;
            _btnEnd.Text = "Rangecheck End";
            _btnEnd.Click += OnEnd;

            _cnt = 0;
            _abort = false;
            Diagnostics.EchoReplyReceived += OnEchoReply;
            Diagnostics.Ping(new List<byte>());
            Device.Transmit();
            _start = DateTime.Now;
        }

        private void OnEchoReply(object sender, EchoReplyReceivedEventArgs e)
        {
            if (_abort)
                return;
            _cnt++;
            double perSecond = _cnt / Math.Max((DateTime.Now - _start).TotalSeconds, 0.001);
            if (_cnt % 10 == 1)
                _eldaTorDevice.Progress = -Convert.ToInt16(perSecond * 10);
            Rangelog.reportRangeEntry(_eldaTorDevice);
            _counter.Text = _cnt.ToString();
            Diagnostics.Ping(new List<byte>());
            Device.Transmit();
        }

        private void OnEnd(object sender, EventArgs e)
        {
            _abort = true;
            Diagnostics.EchoReplyReceived -= OnEchoReply;
            _eldaTorDevice.Status = global::EldaTor.Device.Stati.normal;
            _eldaTorDevice.Progress = 0;
            new SolHome(_eldaTorDevice).Show();
        }
    }
}
