using System;
using System.Collections.Generic;
using System.Collections;
using System.Runtime.CompilerServices;
using GALVONIA.WelraNor.Hermes.Commands;
using GALVONIA.WelraNor.ProtocolLayer;

namespace GALVONIA.WelraNor.Hermes.Diagnostics
{
    class DiagnosticsService : ServiceBase, IDiagnostics
    {
        //This needs to be synchronized, because it's called from the receive Thread
        private EventHandler<EchoReplyReceivedEventArgs> _echoReceived;

        /// <internal />
        public DiagnosticsService(IHermesDevice target)
            : base(target, Hermes.Commands.HermesService.DIAGNOSTICS)
        {
            base.ReceivedCommandBlock += new EventHandler<ReceivedCommandBlockEventArgs>(DiagnosticsService_ReceivedCommandBlock);
        }

        void DiagnosticsService_ReceivedCommandBlock(object sender, ReceivedCommandBlockEventArgs e)
        {
            int serviceId = e.Block.ID;

            // Device command
            if (serviceId == 0) 
                HandleServiceCommand(e.Block.CommandData);
        }

        /// <summary>
        /// Echo reply layout: byte 0 command, byte 1 payload length, payload from offset 2. Other
        /// commands are silently ignored.
        /// </summary>
        private void HandleServiceCommand(IList<byte> commandData)
        {
            byte cmd = commandData[0];

            switch (cmd)
            {
                case (byte)DiagnosticsEvent.ECHO_REPLY:
                    if (_echoReceived != null)
                    {
                        _echoReceived(
                            this, 
                            new EchoReplyReceivedEventArgs(new DataPackageView(commandData, 2, commandData[1])));
                    }
                    break;
            }
        }

        #region IDiagnostics Members

        /// <summary>
        /// Send some bytes to the device. The device will echo it's diagnostic data if the device supports that. See EchoReplyReceived event.
        /// </summary>
        /// <param name="data">Maximum size is 255 bytes</param>
        public void Ping(IList<byte> data)
        {
            if (data.Count > 255) throw new InvalidOperationException("Ping data exceeds maximum size of " + (byte)255 + " bytes");

            List<byte> cmdData = new List<byte>(data.Count + 2);
            cmdData.Add((byte)DiagnosticsCommand.ECHO_REQUEST);
            cmdData.Add((byte)data.Count);
            cmdData.AddRange(data);                                 
            this.AddCommand(cmdData);
        }

        #endregion

        /// <summary>
        /// Indicator, that the device did send build in diagnostic data. For a diagnostic on the Device connected use Ping().
        /// </summary>
        public event EventHandler<EchoReplyReceivedEventArgs> EchoReplyReceived
        {
            // Synchronized because subscribers may change while the receive thread raises the
            // event.
            [MethodImplAttribute(MethodImplOptions.Synchronized)]
            add
            {
                _echoReceived += value;
            }
            [MethodImplAttribute(MethodImplOptions.Synchronized)]
            remove
            {
                _echoReceived -= value;
            }
        }
    }

    class EchoReplyReceivedEventArgs : EventArgs
    {
        readonly IList<byte> _data;

        public IList<byte> Data
        {
            get { return _data; }
        }

        public EchoReplyReceivedEventArgs(IList<byte> data)
        {
            _data = data;
        }
    }
}
