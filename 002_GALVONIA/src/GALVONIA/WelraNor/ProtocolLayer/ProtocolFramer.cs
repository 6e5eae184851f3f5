/*
 * Splits a serial byte stream from an OpenNETCF Port into telegrams framed by DLE STX ... DLE ETX
 * plus two trailing bytes, checks each one and passes it on. The port's receive callback appends
 * each chunk to a shared buffer and logs it in hex, or as a placeholder while card data is
 * flagged. It then cuts complete frames from the front of the buffer. Each cut frame has its
 * doubled DLEs removed and its checksum tested. It is then acknowledged through SendTelegram,
 * unless it is itself an ACK, NAK or boot request, and raised as ReceivedData. The port object is
 * the lock for reads, writes and disposal, Open must be called before data flows, and Close
 * disposes the whole framer.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Text;
using OpenNETCF.IO.Serial;
using GALVONIA.WelraNor.Utils;
using GALVONIA.WelraNor.ProtocolLayer;
using GALVONIA.Collections;
using NLog;

namespace GALVONIA.WelraNor.ProtocolLayer
{
    /// <summary>
    /// Framer is used to separate the incoming
    /// data stream to self sufficient Packages
    /// </summary>
    internal class ProtocolFramer : ICommunication, IDisposable
    {
        # region member
        /// <summary>
        /// Null after Dispose; every member that touches the port checks for null first, so calls
        /// after Close do nothing or report the port as not open.
        /// </summary>
        private Port _port = null;  // opp communication
        /// <summary>
        /// Raw-byte logger: each received chunk is written here as hex, or as a placeholder line
        /// while card data is flagged.
        /// </summary>
        private static Logger _loggerBin = LogManager.GetLogger("OmanRS232BinLog");
        private static Logger _logger = LogManager.GetLogger("GALVONIA.WelraNor.ProtocolLayer.ProtocolFramer");
        private BasicPortSettings _settings;
        private int _baudrate;
        /// <summary>
        /// Set when a chunk or the buffered frame carries 0x22 0xFD at bytes 6 and 7. Cleared only
        /// when a complete frame is cut from the buffer. While it is set, the raw logger writes the
        /// placeholder instead of the bytes.
        /// </summary>
        private bool _lansavanDataReceived = false;
        
        // om delivered
        private ByteCollection _receivedBuffer = null;
        private byte[] _ackData = new byte[]{0,0,0,0,0x40};
        /// <summary>
        /// Optional telegram log set through LogWriter; while it is null, sent and received
        /// telegrams are not written to it.
        /// </summary>
        private IOmanTeleLogfileWriter _logFile = null;
        # endregion

        # region events

        /// <summary>
        /// Raised once for each frame that passes the checksum, after its ACK has been sent, on the
        /// thread that ran the receive callback.
        /// </summary>
        public event ReceivedDataEventHandler ReceivedData = null;
        # endregion
        #region konstruktor

        /// <summary>
        /// Any failure while building or configuring the port is swallowed after a debug assertion,
        /// so a bad port name can leave _port null or only partly set up instead of throwing.
        /// </summary>
        public ProtocolFramer(string portName, BasicPortSettings basicsettings)
        {
            try
            {
                _settings = basicsettings;
                _baudrate = (int)basicsettings.BaudRate;
                _receivedBuffer = new ByteCollection(2048);

                _port = new Port(portName, _settings);
                _port.DataReceived += new Port.CommEvent(port_DataReceived);
                _port.Settings = _settings;
                // With the receive threshold at 1, the callback can fire as soon as a single byte
                // is waiting. Chunks can therefore be as short as one byte, and frames are
                // assembled across many callbacks.
                _port.RThreshold = 1;
                _port.SThreshold = 1;
                byte [] test = _port.Input; 
        
            }
            catch (Exception ex)
            {
                Debug.Assert(false, "ProtocolFramer: " + ex.Message);
            }
        }

        /// <summary>
        /// There is no try block here, so an exception from Port.Open reaches the caller of Open.
        /// </summary>
        public void OpenPort()
        {
            if (_port != null)
                _port.Open();
        }

        /// <summary>
        /// Reading and logging happen under the port lock. The framing loop after them runs outside
        /// that lock, and ProcessReceivedTelegram then takes the port lock again through
        /// SendTelegram to write the ACK.
        /// </summary>
        private void port_DataReceived()
        {
            try
            {
                if (_port != null)
                {
                    lock (_port)
                    {
                        byte[] bInput = _port.Input;
                        // New bytes are appended before the marker test so that a frame split
                        // across several callbacks is tested as a whole.
                        _receivedBuffer.Add(bInput);
                        // Tests the first DLE in the whole buffer, not just the new chunk, so the
                        // flag is raised even when the 0x22 0xFD marker arrived split over several
                        // chunks.
                        int frameStart = _receivedBuffer.IndexOf((byte)0x10, 0);
                        if (frameStart != -1 && frameStart + 7 < _receivedBuffer.Count &&
                            _receivedBuffer[frameStart + 6] == 0x22 && _receivedBuffer[frameStart + 7] == 0xFD)
                        {
                            _lansavanDataReceived = true;
                        }

                        if (_loggerBin.IsInfoEnabled && bInput.Length > 0)
                        {
                            StringBuilder sb = new StringBuilder();
                            foreach (byte b in bInput)
                            {
                                // Format X writes no leading zero, so 0x05 is logged as 5 and 0xAB
                                // as AB.
                                sb.Append(b.ToString("X"));
                                sb.Append(' ');
                            }
                            // Bytes 6 and 7 of this chunk, or of the buffered frame, being 0x22 0xFD marks card data. From
                            // then on every chunk logs only the placeholder, until a complete
                            // frame is cut out and the flag is cleared. Chunks shorter than 8
                            // bytes cannot carry the marker and follow the flag alone.
                            if (bInput.Length >= 8)
                            {
                                
                                // Received Data when Lansavan Data is Requested, will not be logged
                                // If Magdata is RECEIVED then a infor saying 'ENCRYPTED INFORMATION'
                                if (bInput[6] == 0x22 && bInput[7] == 0xFD)
                                {
                                    _loggerBin.Info("ENCRYPTED INFORMATION");
                                    _lansavanDataReceived = true;
                                }
                                else if (_lansavanDataReceived )
                                {
                                    _loggerBin.Info("ENCRYPTED INFORMATION");
                                }
                                else
                                {
                                    _loggerBin.Info(sb.ToString());
                                }
                            }
                            else
                            {
                                if (_lansavanDataReceived )
                                    _loggerBin.Info("ENCRYPTED INFORMATION");
                                else 
                                _loggerBin.Info(sb.ToString());
                            }
                        }
                    } // of lock

                        // Teleprozessor
                        bool receivedDataToProcess = false;
                        // Cuts frames from the front of the buffer: DLE STX (0x10 0x02) opens a
                        // frame, and DLE ETX (0x10 0x03) plus two more bytes closes it. Example:
                        // with 10 02 A B C D E 10 03 X Y (11 bytes), the start is at 0. The end
                        // search from index 5 finds a DLE at 7 with 03 at 8, so 7+4-0 = 11 bytes
                        // are copied and removed. The loop stops once fewer than 7 bytes remain or
                        // a frame tail is incomplete.
                        int searchIndex = 0;
                        for (searchIndex = 0;
                            searchIndex < _receivedBuffer.Count - 6 && !receivedDataToProcess;)
                        {

                            searchIndex = _receivedBuffer.IndexOf((byte)0x10, searchIndex);

                            if (searchIndex == -1)
                            {
                                // With no DLE anywhere, no frame can start in these bytes, so all
                                // of them are dropped.
                                _receivedBuffer.Clear();
                                break;
                            }

                            if (searchIndex > _receivedBuffer.Count - 6)
                            {
                                // A DLE too close to the end to hold a frame header is kept
                                // together with the bytes after it; only the bytes before it are
                                // discarded, and later chunks complete the frame.
                                _receivedBuffer.RemoveRange(0, searchIndex);
                                break;
                            }

                            if (_receivedBuffer[searchIndex + 1] == 02)
                            {
                                // The end search begins five bytes after the start DLE, so the
                                // first bytes after DLE STX are never tested as an end marker.
                                for (int offset = searchIndex + 5; true; )
                                {

                                    offset = _receivedBuffer.IndexOf((byte)0x10, offset);
                                    // No DLE, or a DLE with fewer than three bytes after it, means
                                    // the frame is not complete yet. The outer loop stops and the
                                    // bytes stay buffered for the next callback.
                                    if (offset == (-1) || offset >= _receivedBuffer.Count - 3)
                                    {
                                        receivedDataToProcess = true;
                                        break;
                                    }

                                    if (_receivedBuffer[offset + 1] == 03)
                                    {
                                        // The length runs from the start DLE through DLE, ETX and
                                        // the two bytes after them. RemoveRange(0, offset + 4)
                                        // also drops any bytes that came before the start DLE.
                                        byte[] dataToProcess = new byte[offset + 4 - searchIndex];
                                        _receivedBuffer.CopyTo(searchIndex, dataToProcess, 0, offset + 4 - searchIndex);
                                        _receivedBuffer.RemoveRange(0, offset + 4);
                                        searchIndex = 0;
                                        // A complete frame ends the card-data state, so raw
                                        // logging resumes with the next chunk unless that chunk or
                                        // the buffer front carries the marker again.
                                        _lansavanDataReceived  = false;
                                        // The frame has already been removed, so an exception from
                                        // here jumps to the outer catch. Any further frames still
                                        // in the buffer then wait for the next callback.
                                        ProcessReceivedTelegram(dataToProcess);
                                        break;
                                    }
                                    else
                                    {
                                        // dle doubling
                                        offset = offset + 2;
                                    }


                                }

                            }
                            else
                            {
                                // remove bytes until there is 
                                //  a new 0x10 dle
                                _receivedBuffer.RemoveRange(0, searchIndex + 1);
                                // Restarts the scan at the new front after dropping a DLE that was
                                // not followed by STX.
                                searchIndex = 0;
                            }

                            // search start of telegram

                        } // of forloop to check data

                } // of if
            }
            catch (Exception ex)
            {
                // Any failure in reading, logging or framing is only written to debug output; the
                // buffer keeps whatever state it had reached.
                Debug.WriteLine(ex.Message);
            }



        }

        /// <summary>
        /// nimmt daten aus empfangsbuffer, expandiert sie zu receviedTelegram,
        /// und gibt sie der App. 
        /// </summary>
        private void ProcessReceivedTelegram(byte[] dataToProcess)
        {

            // Expanding Data: Doubling of DLE
            byte[] expandedData = TelegramBase.RemoveDLEDoubleing(dataToProcess);

            // do not accept encrypted data
            if (expandedData[4] == 00)
            {
                // Test of Checksum (CSC)
                if (TelegramBase.GetCheckSum(dataToProcess) == TelegramBase.CalculateReceivedDataSumCheckSum(expandedData))
                {  // Generating ReceivedTelegram out of raw data
                    // Reached only when byte 4 of the un-doubled frame is zero and the checksum
                    // read from the raw frame equals the one computed over the un-doubled data;
                    // other frames are dropped with no reply.
                    ITelegramType0 receivedTele = TelegramType0Impl.CreateTeleOutOfReceivedData(expandedData);


                    // Logging to File byte time data (when enabled)
                    if (_logFile != null)
                        _logFile.WriteReceivedTele(receivedTele);

                    // sending Framework - Ack - returned from iPAQ
                    if (receivedTele.Instruction != Type0_Instruction.ACK_INSTR &&
                        receivedTele.Instruction != Type0_Instruction.NAK_INSTR &&
                        receivedTele.Instruction != Type0_Instruction.BOOT_REQUEST)
                    {

                        // The ACK reuses the received serial and telegram numbers. ACK, NAK and
                        // boot request telegrams get none, so an ACK is never answered with
                        // another ACK.
                        ITelegramType0 ackTelegram = ProtocolFactory.CreateTelegramType0(receivedTele.SerialNumber, Type0_Instruction.ACK_INSTR);
                        ackTelegram.TelegramNumber = receivedTele.TelegramNumber;

                        SendTelegram(ackTelegram, 0);

                        
                    }
                    // received Data Event
                    if (ReceivedData != null)
                    {
                        // Handlers run on the receive thread before the framing loop resumes, so a
                        // slow handler holds back the later frames in the buffer.
                        ReceivedData(this, new ReceivedTelegram_EventArgs(receivedTele));
                    }

                }
            }

        }

        /// <summary>
        /// Synchronized locks on this instance, so sends from callers and ACKs from the receive
        /// path run one at a time; the port lock also keeps writes apart from reads and Dispose.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void SendTelegram(ITelegram telegramToSend, int retryCounter)
        {
            try
            {

                if (telegramToSend != null)
                {

                    // The telegram is written to the log file before the port is checked, so it
                    // can appear in the log even when the port is closed and nothing is sent.
                    byte[] bSend = telegramToSend.BuildTelegram();

                    if (_logFile != null)
                        _logFile.WriteSendTele(telegramToSend);


                    if (_port != null)
                    {
                        lock (_port)
                        {

                            if (_port.IsOpen)
                            {
                                _port.Output = bSend;
                                if (_logger.IsDebugEnabled)
                                {
                                    StringBuilder sb = new StringBuilder(bSend.Length * 3);
                                    for (int i = 0; i < bSend.Length; i++)
                                    {
                                        sb.Append(bSend[i].ToString("X"));
                                        sb.Append(" ");
                                    }

                                    _logger.Debug("ProtocolFramer.SendTelegram: " + sb.ToString());
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {

                // Failures while building or writing are only asserted in debug builds; the caller
                // gets no error.
                Debug.Assert(false, ex.Message);
            }
        }


        #endregion

        #region Properties

        public Port SerialPort
        {
            get { return _port; }
        }

        public int Baudrate
        {
            get { return _baudrate; }
        }

        #endregion

        #region ICommunication Members

        /// <summary>
        /// Closes and releases the port under its lock, so a read or send already in progress
        /// finishes first. Afterwards _port is null, which turns later calls into no-ops. Close and
        /// the finalizer both run this.
        /// </summary>
        public void Dispose()
        {
            if (_port != null)
            {
                lock (_port)
                {
                    _port.Close();
                    _port.Dispose();
                    _port = null;
                }
            }

                // Unterklassen
                if (_receivedBuffer != null)
                {
                    _receivedBuffer.Clear();
                    _receivedBuffer = null;
                }

                if (_settings != null)
                {
                    _settings= null;
                }

                if (_logFile != null)
                    _logFile = null;
                
                // Keeps the finalizer from calling Dispose a second time after an explicit call.
                GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Destruktor: dead man
        /// </summary>
        ~ProtocolFramer()
        {
            Dispose();
        }

        /// <summary>
        /// Returns whether the port ended up open; after Close the port is gone, so this returns
        /// false.
        /// </summary>
        public bool Open()
        {
            OpenPort();
            return _port != null && _port.IsOpen;
        }

        public void Close()
        {
            // Close is final: because it disposes, the framer cannot be opened again afterwards.
            Dispose();
        }

        public bool IsOpen
        {
            get
            {
                return _port != null && _port.IsOpen;
            }
        }

        /// <summary>
        /// Write-only; a null value turns telegram file logging off.
        /// </summary>
        public IOmanTeleLogfileWriter LogWriter
        {
            set { _logFile = value; }
        }
        #endregion


    }
}
