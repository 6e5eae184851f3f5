/*
 * Splits the byte stream of a System.IO.Ports.SerialPort into telegrams framed by DLE STX ... DLE
 * ETX plus two trailing bytes, checks each one and hands it to the application. The port's
 * DataReceived event, or under Mono a 20 ms polling timer, reads the waiting bytes under the port
 * lock. It then passes them to ProcessReceivedData under a receive lock, and that method buffers,
 * logs and cuts frames. Each frame goes to ProcessReceivedTelegram, which checks it, writes it to
 * the optional log with card results masked, acknowledges it through SendTelegram and raises
 * ReceivedData. Until a host login telegram arrives, only router telegrams are raised. Close
 * disposes the port, timer and buffer for good.
 */
using System;
using System.Text;
using System.Threading;
using System.Runtime.CompilerServices;
using GALVONIA.WelraNor.Utils;
using GALVONIA.WelraNor.ProtocolLayer;
using GALVONIA.Collections;
using System.Linq;
using System.Diagnostics;
using System.IO.Ports;
using NLog;

namespace GALVONIA.WelraNor.ProtocolLayer
{

    /// <summary>
    /// Framer is used to separate the incoming
    /// data stream to self sufficient Packages
    /// </summary>
    internal class ProtocolFramer20 : ICommunication, IDisposable
    {
        # region member
        /// <summary>
        /// Null after Dispose; the receive handler, SendTelegram, OpenPort and IsOpen all check for
        /// null before using it.
        /// </summary>
        private SerialPort _port = null;  // opp communication
        /// <summary>
        /// Raw-byte logger: each chunk is written as hex, or as a placeholder while card data is
        /// flagged.
        /// </summary>
        private static NLog.Logger _loggerBin = NLog.LogManager.GetLogger("OmanRS232BinLog");
        private static NLog.Logger _logger = NLog.LogManager.GetLogger("GALVONIA.WelraNor.ProtocolLayer.ProtocolFramer20");
        private int _baudrate;
        /// <summary>
        /// Set when bytes 6 and 7 of a chunk or of the buffered frame are 0x22 0xFD, and cleared
        /// only when a complete frame is cut out; while it is set, raw chunks are logged as the
        /// placeholder.
        /// </summary>
        private bool _lansavanDataReceived = false;

        // om delivered
        private ByteCollection _receivedBuffer = null;
        private byte[] _ackData = new byte[] { 0, 0, 0, 0, 0x40 };
        /// <summary>
        /// Optional telegram log set through LogWriter; while it is null, nothing is written to it.
        /// </summary>
        private IOmanTeleLogfileWriter _logFile = null;
        /// <summary>
        /// Becomes true when a HOST_LOGIN_INSTR telegram arrives while a ReceivedData handler is
        /// attached, and nothing in this class sets it back to false. Until then only
        /// XMT_ROUTER_INSTR telegrams are raised.
        /// </summary>
        private bool _ConnectedToOMNetwork = false;
        /// <summary>
        /// Serializes whole receive passes, read plus framing, so two event threads cannot
        /// interleave their chunks in the buffer.
        /// </summary>
        private readonly object _receiveLock = new object();
        // Mono never raises DataReceived: a poll hands waiting bytes to the same handler.
        private Timer _poll;
        # endregion

        # region events

        /// <summary>
        /// Raised per accepted telegram after its ACK has been sent, on the thread that read the
        /// data, and only once the login gate allows it.
        /// </summary>
        public event ReceivedDataEventHandler ReceivedData = null;
        # endregion
        #region konstruktor

        /// <summary>
        /// Builds an 8N1 port at the given speed. A trailing colon is trimmed from the name, so
        /// COM1: becomes COM1. Failures are logged and asserted, not thrown, which can leave the
        /// framer without a port.
        /// </summary>
        public ProtocolFramer20(string portName, int baudRate)
        {
            try
            {
                _baudrate = baudRate;
                _receivedBuffer = new ByteCollection(2048);
                portName = portName.TrimEnd(new char[] { ':' });
                _port = new SerialPort(portName, baudRate, Parity.None, 8, StopBits.One);
                _port.DataReceived += new SerialDataReceivedEventHandler(_port_DataReceived);
                _port.ErrorReceived += new SerialErrorReceivedEventHandler(_port_ErrorReceived);
                // Type.GetType("Mono.Runtime") is non-null only under Mono. There the timer first
                // fires after 20 ms and then every 20 ms, calling the receive handler with null
                // event args whenever bytes are waiting.
                if (Type.GetType("Mono.Runtime") != null) _poll = new Timer(delegate
                {
                    try
                    {
                        // one reader at a time, so frames are cut in the order they came
                        lock (_receivedBuffer)
                            if (_port != null && _port.IsOpen && _port.BytesToRead > 0)
                                _port_DataReceived(_port, null);
                    }
                    catch (Exception ex)
                    {
                        // Exceptions are caught here because an unhandled exception on a timer
                        // thread would end the process.
                        _logger.Error("poll ex=" + ex.ToString());
                    }
                }, null, 20, 20);

            }
            catch (Exception ex)
            {
                Debug.Assert(false, "ProtocolFramer: " + ex.ToString());
                _logger.Error("ProtocolFramer: " + ex.ToString());
            }
        }

        /// <summary>
        /// Line errors are only logged; bytes that arrive afterwards are still read and framed.
        /// </summary>
        void _port_ErrorReceived(object sender, SerialErrorReceivedEventArgs e)
        {
            _logger.Error("_port_errorReceived: " +e.EventType.ToString());
        }

        /// <summary>
        /// SerialPort raises this on a pool thread. Read and framing run under a receive lock, so
        /// chunks are handled one at a time and in order; only the read is held under the port lock.
        /// </summary>
        void _port_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            if (_port != null)
            {
                lock (_receiveLock)
                {
                byte[] bInput;
                lock (_port)
                {
                    // The array is sized to the bytes waiting at this moment, and bytes that
                    // arrive later wait for the next event or poll.
                    bInput = new Byte[_port.BytesToRead];
                    _port.Read(bInput,0,bInput.Length );
                }
                // Framing runs inside the receive lock but outside the port lock, so SendTelegram
                // can take the port lock to write an ACK from within this call.
                ProcessReceivedData(bInput);
                }
            } // of if
        }

        /// <summary>
        /// Appends a chunk, logs it and cuts every complete frame from the front of the buffer,
        /// leaving an unfinished tail buffered for the next call. It runs only from
        /// _port_DataReceived, under _receiveLock.
        /// </summary>
        private void ProcessReceivedData(byte[] bInput)
        {
            try
            {
                _receivedBuffer.Add(bInput);
                // Tests the first DLE in the whole buffer, so the marker is found even when it
                // arrived split over several chunks.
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
                        // Format X writes no leading zero, so 0x05 is logged as 5 and 0xAB as AB.
                        sb.Append(b.ToString("X"));
                        sb.Append(' ');
                    }
                    // Bytes 6 and 7 of this chunk, or of the buffered frame, being 0x22 0xFD marks card data. Later chunks
                    // log only the placeholder until a frame is cut out and the flag is cleared.
                    // Chunks under 8 bytes follow the flag alone.
                    if (bInput.Length >= 8)
                    {

                        // Received Data when Lansavan Data is Requested, will not be logged
                        // If Magdata is RECEIVED then a infor saying 'ENCRYPTED INFORMATION'
                        if (bInput[6] == 0x22 && bInput[7] == 0xFD)
                        {
                            _loggerBin.Info("ENCRYPTED INFORMATION");
                            _lansavanDataReceived = true;
                        }
                        else if (_lansavanDataReceived)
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
                        if (_lansavanDataReceived)
                            _loggerBin.Info("ENCRYPTED INFORMATION");
                        else
                            _loggerBin.Info(sb.ToString());
                    }
                }
                // Teleprozessor
                bool receivedDataToProcess = false;
                // A frame is DLE STX (0x10 0x02), then data with doubled DLEs, then DLE ETX (0x10
                // 0x03) and two more bytes. Example: 10 02 A B C D E 10 03 X Y gives start 0 and
                // an end DLE at 7 found from index 5, so 11 bytes are cut. The loop stops once
                // fewer than 7 bytes remain or a tail is incomplete.
                int searchIndex = 0;
                for (searchIndex = 0;
                    searchIndex < _receivedBuffer.Count - 6 && !receivedDataToProcess; )
                {
                    searchIndex = _receivedBuffer.IndexOf((byte)0x10, searchIndex);

                    if (searchIndex == -1)
                    {
                        // With no DLE anywhere, no frame can start in these bytes, so all of them
                        // are dropped.
                        _receivedBuffer.Clear();
                        break;
                    }

                    if (searchIndex > _receivedBuffer.Count - 6)
                    {
                        // A DLE too near the end to hold a frame header is kept with what follows
                        // it; only the bytes before it are discarded.
                        _receivedBuffer.RemoveRange(0, searchIndex);
                        break;
                    }

                    if (_receivedBuffer[searchIndex + 1] == 02)
                    {
                        for (int offset = searchIndex + 5; true; )
                        {
                            // The search starts five bytes after the start DLE, and a DLE followed
                            // by anything other than ETX is skipped together with the byte after
                            // it.
                            offset = _receivedBuffer.IndexOf((byte)0x10, offset);
                            // No end DLE, or fewer than three bytes after it, means the frame is
                            // still incomplete; the outer loop stops and the bytes wait for more
                            // data.
                            if (offset == (-1) || offset >= _receivedBuffer.Count - 3)
                            {
                                receivedDataToProcess = true;
                                break;
                            }

                            if (_receivedBuffer[offset + 1] == 03)
                            {
                                // The frame runs from the start DLE through DLE, ETX and two more
                                // bytes. Since the end DLE is searched from five bytes after the
                                // start, every frame is at least 9 bytes long.
                                byte[] dataToProcess = new byte[offset + 4 - searchIndex];
                                _receivedBuffer.CopyTo(searchIndex, dataToProcess, 0, offset + 4 - searchIndex);
                                try
                                {
                                    // A failure while handling one frame is only logged, and the
                                    // frame is still removed below, so a bad frame cannot block
                                    // the buffer.
                                    ProcessReceivedTelegram(dataToProcess);
                                }
                                catch (Exception ex)
                                {
                                    _logger.Error("ProcessReceivedTelegram ex=" + ex.ToString());
                                }
                                // The frame is removed only after it has been processed, together
                                // with any bytes that came before its start DLE.
                                _receivedBuffer.RemoveRange(0, offset + 4);
                                searchIndex = 0;
                                // A complete frame ends the card-data state, so raw logging
                                // resumes unless the next chunk or the buffer front carries the
                                // marker again.
                                _lansavanDataReceived = false;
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
                        // Restarts the scan at the new front after dropping a DLE that was not
                        // followed by STX.
                        searchIndex = 0;
                    }

                    // search start of telegram

                } // of forloop to check data
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
                // Any other failure ends this pass; the buffer keeps whatever state it had
                // reached, and the next chunk resumes framing from there.
                _logger.Error("ProcessReceivedData ex=" + ex.ToString());
            }
        }

        /// <summary>
        /// Errors from Port.Open are logged and not thrown; Open reports the result through the
        /// port's IsOpen state.
        /// </summary>
        private void OpenPort()
        {
            _logger.Debug("OpenPort start");
            try
            {
                if (_port != null)
                {
                    _port.Open();
                }
            }
            catch (Exception ex)
            {
                _logger.Error("OpenPort ex=" + ex.ToString());
            }
            _logger.Debug("OpenPort end");
        }

        /// <summary>
        /// nimmt daten aus empfangsbuffer, expandiert sie zu receviedTelegram,
        /// und gibt sie der App. 
        /// </summary>
        private void ProcessReceivedTelegram(byte[] dataToProcess)
        {
            _logger.Debug("ProcessReceivedTelegram start");
            // The raw frame is masked when bytes 6 and 7 are 0x22 0xFD; since every frame is at
            // least 9 bytes, these indexes always exist.
            if (_logger.IsDebugEnabled)
            {
                if (dataToProcess[6] == 0x22 && dataToProcess[7] == 0xFD)
                {
                    _logger.Debug("receivedTele: ENCRYPTED INFORMATION");
                }
                else
                {
                    StringBuilder sb = new StringBuilder(dataToProcess.Length * 2);
                    for (int i = 0; i < dataToProcess.Length; i++)
                    {
                        sb.Append(dataToProcess[i].ToString("X"));
                        sb.Append(" ");
                    }
                    _logger.Debug("receivedTele: " + sb.ToString());
                }
            }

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
                    {
                        // Problems with SocoToEnc in endscreen, endscreenbuffer
                        // The below if-structure will prevent receivedTelegrams to be written
                        // to normal log, only write to _overlogging
                        bool isEncryptedResultData = false;
                        // For the file log only, a TAG_DATA_INSTR telegram whose first data byte
                        // is 0xFD is replaced by a telegram with the same instruction and number
                        // and a fixed byte sequence as its data. The real telegram still goes to
                        // the application.
                        if (receivedTele.Instruction == Type0_Instruction.TAG_DATA_INSTR)
                        {
                            if (receivedTele.TelegramData[0] == 0xFD) // $FD is Encrypt Results from RouToEnc
                                isEncryptedResultData = true;
                        }
                        if (isEncryptedResultData)
                        {
                            byte[] hide = new byte[]{ 0x45, 0x4E, 0x43, 0x52, 0x59, 0x50, 0x54, 0x45, 0x44, 0x20, 0x49, 0x4E,
                                                      0x46, 0x4F, 0x52, 0x4D, 0x41, 0x54, 0x49, 0x4F, 0x4E };
                            ITelegramType0 tHide = new TelegramType0Impl();
                            tHide.Instruction = receivedTele.Instruction;
                            tHide.TelegramNumber = receivedTele.TelegramNumber;
                            tHide.Data.Add(ProtocolFactory.CreateCommand(hide));
                            _logFile.WriteReceivedTele(tHide);
                        }
                        else 
                            _logFile.WriteReceivedTele(receivedTele);
                    }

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
                        ReceivedTelegram_EventArgs tv = new ReceivedTelegram_EventArgs(receivedTele);
                        // Checked only while a handler is attached, so a login received with no
                        // subscriber does not open the gate.
                        if (tv.Telegram.Instruction == Type0_Instruction.HOST_LOGIN_INSTR)
                            _ConnectedToOMNetwork = true;

                        // Before login, telegrams other than XMT_ROUTER_INSTR are still
                        // acknowledged and logged but never raised.
                        if (_ConnectedToOMNetwork || tv.Telegram.Instruction == Type0_Instruction.XMT_ROUTER_INSTR)
                            ReceivedData(this, tv);
                    }

                }
            }
        }

        /// <summary>
        /// Synchronized locks on this instance, so caller sends and receive-path ACKs run one at a
        /// time; the port lock also keeps writes apart from reads and Dispose.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void SendTelegram(ITelegram telegramToSend, int retryCounter)
        {
            try
            {
                if (telegramToSend != null)
                {
                    byte[] bSend = telegramToSend.BuildTelegram();

                    // The telegram is logged before the port is checked, so it can appear in the
                    // log even when the port is closed and nothing is sent.
                    if (_logFile != null)
                        _logFile.WriteSendTele(telegramToSend);

                    if (_port != null)
                    {
                        lock (_port)
                        {
                            if (_port.IsOpen)
                            {
                                _port.Write(bSend, 0, bSend.Length);
                                
                                if (_logger.IsDebugEnabled)
                                {
                                    StringBuilder sb = new StringBuilder(bSend.Length * 3);
                                    for (int i = 0; i < bSend.Length; i++)
                                    {
                                        sb.Append(bSend[i].ToString("X"));
                                        sb.Append(" ");
                                    }

                                    _logger.Debug("ProtocolFramer20.SendTelegram: " + sb.ToString());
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

        public System.IO.Ports.SerialPort SerialPort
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
        /// Stops the Mono poll first, unhooks DataReceived, pauses 200 ms and then closes the port
        /// under its lock, so a read already holding that lock finishes first. If the close throws,
        /// the error is logged and _port stays set.
        /// </summary>
        public void Dispose()
        {
            _logger.Debug("ProtocolFramer20.Dispose");
            if (_poll != null)
                _poll.Dispose();

            if (_port != null)
            {
                // A new delegate for the same method and instance compares equal to the one added
                // in the constructor, so this removes that handler.
                _port.DataReceived -= new SerialDataReceivedEventHandler(_port_DataReceived);
                Thread.Sleep(200);
                lock (_port)
                {
                    try
                    {
                        _port.Close();
                        _port.Dispose();
                        _port = null;
                    }
                    catch (Exception ex)
                    {
                        _logger.Error("ProtocolFramer20.Dispose - Not able to close Port. ex=" + ex.ToString());
                    }
                }


            }
            // Unterklassen
            if (_receivedBuffer != null)
            {
                // Clearing and nulling the buffer makes any receive pass that still runs after
                // this fail inside its own catch.
                _receivedBuffer.Clear();
                _receivedBuffer = null;
            }


            if (_logFile != null)
                _logFile = null;

            // Keeps the finalizer from running Dispose a second time after an explicit call.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Destruktor: dead man
        /// </summary>
        ~ProtocolFramer20()
        {
            Dispose();
        }

        public bool Open()
        {
            OpenPort();
            // Returns whether the port ended up open; after Close the port is null, so this
            // returns false.
            return _port != null && _port.IsOpen;
        }

        public void Close()
        {
            // Close is final: because it disposes, the framer cannot be reopened afterwards.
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
