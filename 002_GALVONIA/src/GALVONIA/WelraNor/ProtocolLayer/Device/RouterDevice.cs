using System;
using GALVONIA.WelraNor.Utils;

namespace GALVONIA.WelraNor.ProtocolLayer.Device
{
    /// <summary>
    /// Router device driver over the Windows CE framer (ProtocolFramer), whose baud rate is fixed
    /// by its port settings: until a router answers, each timeout asks for the base stations'
    /// serial number; the router's login request reports the connection. RouterDevice20 is the
    /// desktop counterpart, which also searches the baud rate.
    /// </summary>
    internal class RouterDevice : DeviceBase
    {
        public RouterDevice(int serialNr, ICommunication protocolFramer, ProtocolHandler protocolHandler)
            : base(serialNr, protocolFramer, protocolHandler)
        {
        }

        protected override void HandleRepeateTimeout()
        {
            if (_serialNumber != 0)
            {
                base.HandleRepeateTimeout();
                return;
            }
            ITelegramType0 tele = ProtocolFactory.CreateTelegramType0(0, Type0_Instruction.ROUTER_CMD_INSTR);
            tele.Data.Add(ProtocolFactory.CreateCommand(new byte[] { (byte)TelegramType0.RouterSubCommand.GET_BASE_STATIONS_SNR }));
            tele.TelegramNumber = ++_telegramNumber;
            _protocolFramer.SendTelegram(tele, 0);
        }

        public override void ReceivedTelegramType0(ITelegramType0 data)
        {
            if (data.Instruction == Type0_Instruction.XMT_ROUTER_INSTR)
                _serialNumber = data.SerialNumber;
            else if (data.Instruction == Type0_Instruction.ROUTER_REQU_HOST_LOGIN_INSTR)
            {
                _serialNumber = data.SerialNumber;
                lock (_sendBuffer.SyncRoot)
                    _sendBuffer.Clear();
                ResetStatistics();
                _lastReceivedTelegramNumber = UInt16.MaxValue;
                _timeBaseMultiplier = 2;
                _protocolHandler.RiseConnected_Event(new EventArgs());
            }
            base.ReceivedTelegramType0(data);
        }
    }
}
