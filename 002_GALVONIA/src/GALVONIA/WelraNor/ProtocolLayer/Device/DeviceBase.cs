using System;
using System.Collections;
using GALVONIA.Utils.Statistics;
using GALVONIA.WelraNor.Utils;

namespace GALVONIA.WelraNor.ProtocolLayer.Device
{
    /// <summary>
    /// Link layer of one device (serial number) on the radio network. Telegrams to the device
    /// are numbered as they are queued and sent one at a time; the head of the
    /// queue is repeated on every repeat timeout until the router's TELE_ACK with OKFromBase (or
    /// BootLoaderFinishedOK) for its number arrives, then the next one goes out. Received
    /// telegrams other than ACK/NAK are passed up once (a repeated telegram number is dropped).
    /// The queue size is published in the SEND_BUF_SIZE statistic under the serial number.
    /// </summary>
    internal abstract class DeviceBase : IDisposable
    {
        private static NLog.Logger _logger = NLog.LogManager.GetLogger("GALVONIA.WelraNor.ProtocolLayer.Device.DeviceBase");

        protected int _serialNumber;
        protected byte _telegramNumber = 0;
        protected int _lastReceivedTelegramNumber = UInt16.MaxValue;
        protected ArrayList _sendBuffer = new ArrayList();
        protected ICommunication _protocolFramer;
        protected ProtocolHandler _protocolHandler;
        /// <summary>
        /// Timer ticks (500 ms each) since the last send; at _timeBaseMultiplier the repeat
        /// timeout is handled.
        /// </summary>
        protected int _timeBaseCount = 0;
        protected int _timeBaseMultiplier = 1;
        private int _repeatCount = 0;

        protected DeviceBase(int serialNr, ICommunication protocolFramer, ProtocolHandler protocolHandler)
        {
            _serialNumber = serialNr;
            _protocolFramer = protocolFramer;
            _protocolHandler = protocolHandler;
        }

        public int SerialNumber
        {
            get { return _serialNumber; }
        }

        /// <summary>
        /// Queues the telegram; it is sent at once when nothing else waits for an acknowledgement.
        /// </summary>
        public virtual void Send(ITelegram tele)
        {
            bool sendNow;
            lock (_sendBuffer.SyncRoot)
            {
                ((ITelegramType0)tele).TelegramNumber = ++_telegramNumber;
                _sendBuffer.Add(tele);
                sendNow = _sendBuffer.Count == 1;
            }
            PublishSendBufferSize();
            if (sendNow)
                SendHead();
        }

        /// <summary>
        /// The telegram at the head of the queue (the one sent last), or null.
        /// </summary>
        public ITelegramType0 GetLastTelegram()
        {
            lock (_sendBuffer.SyncRoot)
            {
                return _sendBuffer.Count > 0 ? _sendBuffer[0] as ITelegramType0 : null;
            }
        }

        /// <summary>
        /// Drops the acknowledged head of the queue and sends the next telegram.
        /// </summary>
        public void SendNextTeleRemoveOld()
        {
            lock (_sendBuffer.SyncRoot)
            {
                if (_sendBuffer.Count > 0)
                    _sendBuffer.RemoveAt(0);
            }
            _repeatCount = 0;
            PublishSendBufferSize();
            SendHead();
        }

        /// <summary>
        /// Sends the head of the queue again, with its number unchanged.
        /// </summary>
        public void RepeatTele()
        {
            ITelegramType0 tele = GetLastTelegram();
            if (tele == null)
                return;
            _timeBaseCount = 0;
            _repeatCount++;
            _logger.Debug("DeviceBase.RepeatTele snr=" + _serialNumber + " nr=" + tele.TelegramNumber + " repeat=" + _repeatCount);
            _protocolFramer.SendTelegram(tele, _repeatCount);
        }

        public void ResetStatistics()
        {
            _repeatCount = 0;
            PublishSendBufferSize();
        }

        /// <summary>
        /// Called by the ProtocolHandler's timer every 500 ms.
        /// </summary>
        public void DoTimerEvent()
        {
            if (++_timeBaseCount >= _timeBaseMultiplier)
            {
                _timeBaseCount = 0;
                HandleRepeateTimeout();
            }
        }

        protected virtual void HandleRepeateTimeout()
        {
            RepeatTele();
        }

        public virtual void ReceivedTelegramType0(ITelegramType0 tele)
        {
            switch (tele.Instruction)
            {
                case Type0_Instruction.TELE_ACK_INSTR:
                    ITelegramType0 last = GetLastTelegram();
                    byte[] data = tele.TelegramData;
                    if (last != null && last.TelegramNumber == tele.TelegramNumber && data.Length > 0
                        && (data[0] == (byte)ACKInstruction.OKFromBase || data[0] == (byte)ACKInstruction.BootLoaderFinishedOK))
                        SendNextTeleRemoveOld();
                    return;
                case Type0_Instruction.TELE_ACK_CONF_INSTR:
                    return;
            }
            if (tele.TelegramNumber == _lastReceivedTelegramNumber)
            {
                _logger.Debug("DeviceBase.ReceivedTelegramType0 snr=" + _serialNumber + " repeated telegram " + tele.TelegramNumber + " dropped");
                return;
            }
            _lastReceivedTelegramNumber = tele.TelegramNumber;
            _protocolHandler.RiseReceivedTelegram_Event(new ReceivedTelegram_EventArgs(tele));
        }

        private void SendHead()
        {
            ITelegramType0 tele = GetLastTelegram();
            if (tele == null)
                return;
            _timeBaseCount = 0;
            _protocolFramer.SendTelegram(tele, 0);
        }

        private void PublishSendBufferSize()
        {
            int count;
            lock (_sendBuffer.SyncRoot)
                count = _sendBuffer.Count;
            StatManager<int, int>.GetManager(ProtocolFactory.STATISTIC_GROUP_KEY_SEND_BUF_SIZE)[_serialNumber].Value = count;
        }

        public virtual void Dispose()
        {
            lock (_sendBuffer.SyncRoot)
                _sendBuffer.Clear();
            PublishSendBufferSize();
            // A router's finalizer would dispose it again and publish its empty buffer once more,
            // at a time the GC chooses: a later device with the same serial could be shown updated
            // in the middle of its update.
            GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    /// A classic handheld terminal, created on its power-on or RF printer status telegram.
    /// </summary>
    internal class HandHeldDevice : DeviceBase
    {
        public HandHeldDevice(int serialNr, ICommunication protocolFramer, ProtocolHandler protocolHandler)
            : base(serialNr, protocolFramer, protocolHandler)
        {
        }
    }

    /// <summary>
    /// An OMT terminal, created on a power-on telegram with 5 data bytes.
    /// </summary>
    internal class OMTDevice : DeviceBase
    {
        public OMTDevice(int serialNr, ICommunication protocolFramer, ProtocolHandler protocolHandler)
            : base(serialNr, protocolFramer, protocolHandler)
        {
        }
    }

    /// <summary>
    /// An OMB base (serial numbers 50000 to 54999), created on the first telegram sent to it.
    /// </summary>
    internal class OMBDevice : DeviceBase
    {
        public OMBDevice(int serialNr, ICommunication protocolFramer, ProtocolHandler protocolHandler)
            : base(serialNr, protocolFramer, protocolHandler)
        {
        }
    }
}
