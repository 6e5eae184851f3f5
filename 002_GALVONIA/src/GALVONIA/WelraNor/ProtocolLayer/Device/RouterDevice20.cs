/*
 * Drives the connection handshake with a router over a serial port, then repeats or drops pending
 * telegrams on timeout. While no serial number is known, each repeat timeout moves the port to the
 * next rate in a fixed list and polls address 0 with GET_BASE_STATIONS_SNR. An XMT_ROUTER_INSTR or
 * ROUTER_REQU_HOST_LOGIN_INSTR telegram records the sender's serial number, requests the software
 * version and moves the port to the configured rate. A host login request that arrives after that
 * switch marks the device connected. Too many timeouts without a login send the device back to
 * scanning, and all serial access goes through the ProtocolFramer20 cast below.
 */
using System;
using GALVONIA.WelraNor.Utils;
using System.Diagnostics;

namespace GALVONIA.WelraNor.ProtocolLayer.Device
{
    internal class RouterDevice20 : DeviceBase
    {
        private static NLog.Logger _logger = NLog.LogManager.GetLogger("GALVONIA.WelraNor.ProtocolLayer.Device.RouterDevice20");

        /// <summary>
        /// Rates are tried during scanning in this order. The constructor loop and the wrap in
        /// HandleRepeateTimeout both assume exactly four entries.
        /// </summary>
        private int[] _baudRatesArray = new int[] { 115200, 57600, 19200, 9600 };
        /// <summary>
        /// Index of the rate the next scanning timeout will apply. It starts at the configured
        /// rate, so that rate is tried first.
        /// </summary>
        private int _currentBaudrateIndex = 0;
        /// <summary>
        /// Set only when a host login request arrives after the switch to the configured rate.
        /// Together with _xmtRouterInstructionReceived it gates normal repeat handling.
        /// </summary>
        private bool _hostLoginReceived = false;
        private bool _xmtRouterInstructionReceived = false;
        /// <summary>
        /// True once SetTargetBaudRate has moved the port to the configured rate. It decides
        /// whether a host login request completes the connection or restarts the version request.
        /// </summary>
        private bool _baudRateChanged = false;
        /// <summary>
        /// Counts repeat timeouts spent waiting for the host login; reaching 20 sends the device
        /// back to scanning.
        /// </summary>
        private int _loginTimeOutCount = 0;

        public RouterDevice20(int serialNr, ICommunication protocolFramer, ProtocolHandler protocolHandler)
            : base(serialNr, protocolFramer, protocolHandler)
        {
            _hostLoginReceived = false;
            _xmtRouterInstructionReceived = false;
            // The port starts at the configured rate, which must be one of the four scan rates.
            ProtocolFramer.SerialPort.BaudRate = ProtocolFramer.Baudrate;

            // i is declared outside the loop so that i == 4 afterwards means no entry matched.
            // Example: 19200 stops at i = 2, while 38400 runs to 4 and throws.
            int i = 0;
            for (; i < 4; i++)
            {
                if (_baudRatesArray[i] == ProtocolFramer.Baudrate)
                {
                    _currentBaudrateIndex = i;
                    break;
                }
            }

            if (i == 4)
                throw new ArgumentOutOfRangeException("baudRate", @"The used baudrate is not valid. Please use one of 115200,57600,19200,9600.");
        }

        /// <summary>
        /// Every serial operation in this class goes through this cast, so a framer of any other
        /// type makes each of them throw.
        /// </summary>
        private ProtocolFramer20 ProtocolFramer
        {
            get
            {
                if (_protocolFramer is ProtocolFramer20)
                    return (ProtocolFramer20)_protocolFramer;
                else
                    throw new Exception("RouterDevice20 -> ProtocolFramer: Error => _protocolFramer is not of type \"ConnectionSelector\" or \"ProtocolFramer20\"!");
            }
        }


        /// <summary>
        /// Runs on each repeat timeout and advances the handshake. With serial number 0 it scans
        /// rates. While the handshake is incomplete it only counts toward the login timeout. Once
        /// connected, it resends the telegram from the inherited GetLastTelegram, for some
        /// subcommands after removing the send buffer's first entry.
        /// </summary>
        protected override void HandleRepeateTimeout()
        {
            // Numbered fields: 1 time base count, 2 time base multiplier, 3 serial number, 4 host
            // login flag, 5 rate-changed flag, 6 rate index, 7 router-instruction flag, 8 login
            // timeout count.
            _logger.Debug("RouterDevice20.HandleRepeateTimeout 1=" + _timeBaseCount.ToString() + ";2=" + _timeBaseMultiplier.ToString() + ";3=" + _serialNumber.ToString() + ";4=" + _hostLoginReceived.ToString() + ";5=" + _baudRateChanged.ToString() + ";6=" + _currentBaudrateIndex.ToString() + ";7=" + _xmtRouterInstructionReceived.ToString() + ";8=" + _loginTimeOutCount.ToString());
            if (_serialNumber == 0)
            {
                // Scanning restarts the handshake, so both flags are cleared before the next rate
                // is tried.
                _hostLoginReceived = false;
                _baudRateChanged = false;
                try
                {
                    // Post-increment applies the current entry and then advances. Example: index 3
                    // sets 9600, becomes 4 and wraps to 0, so the next timeout tries 115200.
                    ProtocolFramer.SerialPort.BaudRate = _baudRatesArray[_currentBaudrateIndex++];
                    if (_currentBaudrateIndex > 3)
                        _currentBaudrateIndex = 0;
                    _logger.Info("RouterDevice20.HandleRepeateTimeout GET_BASE_STATIONS_SNR on " + ProtocolFramer.SerialPort.BaudRate + "baud");
                    // Sent to address 0 because no serial number is known yet.
                    byte[] cmdData = { (byte)TelegramType0.RouterSubCommand.GET_BASE_STATIONS_SNR };
                    ITelegramType0 tele = ProtocolFactory.CreateTelegramType0(0, Type0_Instruction.ROUTER_CMD_INSTR);
                    tele.Data.Add(ProtocolFactory.CreateCommand(cmdData));
                    tele.TelegramNumber = ++_telegramNumber;
                    ProtocolFramer.SendTelegram(tele, 0);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("RouterDevice20.HandleRepeateTimeout _serialNumber==0\n   ex=" + ex.ToString() + "\n StackTrace=" + ex.StackTrace);
                    _logger.Error("RouterDevice20.HandleRepeateTimeout _serialNumber==0\n   ex=" + ex.ToString() + "\n StackTrace=" + ex.StackTrace);
                }
                return;
            }
            else if (_hostLoginReceived == false || _xmtRouterInstructionReceived == false)
            {
                try
                {
                    // Only a missing host login is counted; if just the router instruction flag is
                    // false, the timeout does nothing.
                    if (_hostLoginReceived == false)
                    {
                        // After 20 counted timeouts, the 21st resets the serial number to 0, so
                        // the next timeout resumes rate scanning from the current index.
                        if (_loginTimeOutCount < 20)
                        {
                            _loginTimeOutCount++;
                        }
                        else
                        {
                            _xmtRouterInstructionReceived = false;
                            _baudRateChanged = false;
                            _serialNumber = 0;
                            _loginTimeOutCount = 0;
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error("RouterDevice20.HandleRepeateTimeout _hostLoginReceived == false || _xmtRouterInstructionReceived == false\n   ex=" + ex.ToString() + "\n StackTrace=" + ex.StackTrace);
                }
                return;
            }
            // From here the handshake is complete; a null result means nothing is pending and
            // nothing is sent.
            ITelegram tele2 = GetLastTelegram();
            if (tele2 != null)
            {
                try
                {
                    // This is an exact type check, so subclasses such as HermesTelegram skip the
                    // subcommand handling and are simply resent.
                    if (tele2.GetType() == typeof(TelegramType0Impl))
                    {
                        ITelegramType0 tele0 = (ITelegramType0)tele2;
                        if (tele0.Instruction == Type0_Instruction.ROUTER_CMD_INSTR)
                        {
                            // The first data byte of a router command is its subcommand. An empty
                            // payload throws here and is logged by the catch below.
                            TelegramType0.RouterSubCommand sub = (TelegramType0.RouterSubCommand)tele0.TelegramData[0];
                            switch (sub)
                            {
                                // For these subcommands nothing changes before the resend after
                                // the switch.
                                case TelegramType0.RouterSubCommand.SET_CHANNEL_NR:
                                case TelegramType0.RouterSubCommand.WRITE_FLASH:
                                case TelegramType0.RouterSubCommand.GET_BASE_STATIONS_SNR:
                                case TelegramType0.RouterSubCommand.GET_SOFTWARE_VERSION:
                                case TelegramType0.RouterSubCommand.GET_CHANNEL_NR:
                                    _logger.Debug("RouterDevice20.HandleRepeateTimeout - Repeating Telegram");
                                    break;
                                // For SYSTEM_RESET and any unlisted subcommand, the send buffer's
                                // first entry is removed under its SyncRoot lock and statistics
                                // are reset. The telegram is still passed to SendTelegram after
                                // the switch.
                                case TelegramType0.RouterSubCommand.SYSTEM_RESET:
                                default:
                                    #region Monitor-Block
                                    bool lockWasTaken = false;
                                    object temp = _sendBuffer.SyncRoot;
                                    try
                                    {
                                        // Monitor.Enter with a ref flag lets the finally block
                                        // call Exit only if the lock was actually taken.
                                        System.Threading.Monitor.Enter(temp, ref lockWasTaken);
                                        _sendBuffer.RemoveAt(0);
                                    }
                                    finally
                                    {
                                        if (lockWasTaken) System.Threading.Monitor.Exit(temp);
                                    }
                                    #endregion
                                    ResetStatistics();
                                    break;
                            }
                        }
                    }
                    ProtocolFramer.SendTelegram(tele2, 0);
                }
                catch (Exception ex)
                {
                    _logger.Error("RouterDevice20.HandleRepeateTimeout _sendBuffer.Count > 0\n   ex=" + ex.ToString() + "\n StackTrace=" + ex.StackTrace);
                }
            }
        }

        /// <summary>
        /// Handles received type-0 telegrams for the handshake and acknowledgements, then passes
        /// the telegram to the base handler. The one exception is an ACK that arrives while there
        /// is no last telegram, which returns early.
        /// </summary>
        public override void ReceivedTelegramType0(ITelegramType0 data)
        {
            _logger.Debug("RouterDevice20.ReceivedTelegramType0");
            try
            {
                byte iValue = (byte)data.Instruction;
                switch (iValue)
                {
                    #region TELE_ACK_CONF_INSTR
                    case (byte)Type0_Instruction.TELE_ACK_CONF_INSTR:
                    case (byte)Type0_Instruction.TELE_ACK_INSTR:
                        {
                            ITelegramType0 last = GetLastTelegram();
                            // Returning here skips the base.ReceivedTelegramType0 call at the end
                            // of the method.
                            if (last == null) return;
                            byte iSubIValue = 0;

                            // Only TELE_ACK_INSTR has a case here, so TELE_ACK_CONF_INSTR changes
                            // nothing in this class.
                            switch (iValue)
                            {
                                case (byte)Type0_Instruction.TELE_ACK_INSTR:
                                    {
                                        iSubIValue = data.TelegramData[0];
                                        switch (iSubIValue)
                                        {
                                            case (byte)ACKInstruction.OKFromBase:
                                            case (byte)ACKInstruction.BootLoaderFinishedOK:
                                                {
                                                    // The ack must carry the last telegram's number or a
                                                    // higher one. Example: last 0x12 with ack 0x11
                                                    // leaves the queue unchanged, while any other ACK
                                                    // code triggers RepeatTele.
                                                    if (data.TelegramNumber >= last.TelegramNumber)
                                                    {
                                                        SendNextTeleRemoveOld();
                                                    }
                                                }
                                                break;
                                            default:
                                                RepeatTele();
                                                break;
                                        }
                                    }
                                    break;
                            }
                            break;
                        }
                    #endregion
                    #region XMT_ROUTER_INSTR
                    case (byte)Type0_Instruction.XMT_ROUTER_INSTR:
                        _logger.Debug("RouterDevice20.ReceivedTelegramType0 case (byte)Type0_Instructions.XMT_ROUTER_INSTR");
                        // Accepted while any part of the handshake is missing; once connected,
                        // further XMT_ROUTER_INSTR telegrams only reach the base handler.
                        if (_serialNumber == 0 || _xmtRouterInstructionReceived == false || _hostLoginReceived == false)
                        {
                            // The sender's serial number becomes the device address, which ends
                            // rate scanning on the next timeout.
                            _serialNumber = data.SerialNumber;
                            _logger.Debug("RouterDevice20.ReceivedTelegramType0 - 1");
                            if (_xmtRouterInstructionReceived == false)
                            {
                                _logger.Debug("RouterDevice20.ReceivedTelegramType0 - 2");

                                // The version request goes to the newly learned serial number and
                                // is sent at the scan rate, before SetTargetBaudRate switches the
                                // port.
                                byte[] cmdData = { (byte)TelegramType0.RouterSubCommand.GET_SOFTWARE_VERSION };
                                ITelegramType0 tele = ProtocolFactory.CreateTelegramType0(SerialNumber, Type0_Instruction.ROUTER_CMD_INSTR);
                                tele.Data.Add(ProtocolFactory.CreateCommand(cmdData));
                                tele.TelegramNumber = ++_telegramNumber;

                                _logger.Debug("RouterDevice20.ReceivedTelegramType0 - 3");
                                ProtocolFramer.SendTelegram(tele, 0);
                                _logger.Debug("RouterDevice20.ReceivedTelegramType0 - 4");
                                _xmtRouterInstructionReceived = true;

                                SetTargetBaudRate();
                                _logger.Debug("RouterDevice20.ReceivedTelegramType0 - 5");
                            }
                        }

                        break;
                    #endregion
                    #region ROUTER_REQU_HOST_LOGIN_INSTR
                    // A host login request arriving after the rate switch completes the
                    // connection. One arriving before it repeats the version request and the rate
                    // switch, as in the XMT_ROUTER_INSTR branch.
                    case (byte)Type0_Instruction.ROUTER_REQU_HOST_LOGIN_INSTR:
                        _serialNumber = data.SerialNumber;
                        {
                            if (_baudRateChanged)
                            {
                                _hostLoginReceived = true;
                                OnConnected();
                            }
                            else
                            {
                                byte[] cmdData = { (byte)TelegramType0.RouterSubCommand.GET_SOFTWARE_VERSION };
                                ITelegramType0 tele = ProtocolFactory.CreateTelegramType0(SerialNumber, Type0_Instruction.ROUTER_CMD_INSTR);
                                tele.Data.Add(ProtocolFactory.CreateCommand(cmdData));
                                tele.TelegramNumber = ++_telegramNumber;
                                _xmtRouterInstructionReceived = true;
                                ProtocolFramer.SendTelegram(tele, 0);
                                SetTargetBaudRate();
                            }
                            // Every host login request resets the login timeout and clears all
                            // queued telegrams and statistics.
                            _loginTimeOutCount = 0;
                            #region Monitor-Block
                            bool lockWasTaken = false;
                            object temp = _sendBuffer.SyncRoot;
                            try
                            {
                                System.Threading.Monitor.Enter(temp, ref lockWasTaken);

                                _sendBuffer.Clear();
                                _logger.Debug("DeviceBase.ReceivedTelegramType0 - SendBuffer cleard");
                            }
                            finally
                            {
                                if (lockWasTaken) System.Threading.Monitor.Exit(temp);
                            }
                            #endregion
                            ResetStatistics();
                            _lastReceivedTelegramNumber = UInt16.MaxValue;
                        }
                        break;
                    #endregion
                    default:
                        break;
                } //switch (iValue)

            }
            catch (Exception ex)
            {
                // In debug builds the assertion stops on the error; in all builds it is logged and
                // the base handler still runs.
                System.Diagnostics.Debug.Assert(false, ex.Message);
                _logger.Error("RouterDevice20.ReceivedTelegramType0 EXCEPTION - " + ex.ToString());
            }
            base.ReceivedTelegramType0(data);
        }

        /// <summary>
        /// Sets the time base multiplier to 2 and raises the handler's connected event. It is
        /// called only for a host login request received after the rate switch.
        /// </summary>
        private void OnConnected()
        {
            _logger.Debug("RouterDevice20.OnConnected");
            _timeBaseMultiplier = 2;
            _protocolHandler.RiseConnected_Event(new EventArgs());
        }

        /// <summary>
        /// Waits 50 ms, plus 4 ms more on platforms other than Windows CE, then moves the port to
        /// the configured rate and sets _baudRateChanged. Both callers hand the version request to
        /// SendTelegram just before this, at the old rate.
        /// </summary>
        private void SetTargetBaudRate()
        {
            _logger.Debug("RouterDevice20.SetTargetBaudRate - start");
            System.Threading.Thread.Sleep(50);
            _logger.Debug("RouterDevice20.SetTargetBaudRate - 1");
            if (System.Environment.OSVersion.Platform != PlatformID.WinCE) System.Threading.Thread.Sleep(4);
            _logger.Debug("RouterDevice20.SetTargetBaudRate - 2");
            ProtocolFramer.SerialPort.BaudRate = ProtocolFramer.Baudrate;
            _logger.Debug("RouterDevice20.SetTargetBaudRate - end");
            _baudRateChanged = true;
        }

        ~RouterDevice20()
        {
            Dispose();
        }
    }
}
