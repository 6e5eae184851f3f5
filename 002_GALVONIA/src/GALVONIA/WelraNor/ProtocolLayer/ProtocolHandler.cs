/*
 * Routes telegrams between one communication object and a list of device objects keyed by serial
 * number, and reports failures through the ErrorProvider event. Communicator must be set before
 * Init, because the setter subscribes the receive handler to the communicator's ReceivedData
 * event. Init then puts a router device in slot 0, opens the communicator and starts a one-shot
 * timer. Outgoing telegrams pass through Send, which finds or creates the matching device and
 * hands the telegram to it. Incoming ones are dispatched by instruction, either to slot 0 or to a
 * device found or created by serial number, and each timer tick calls DoTimerEvent on every
 * device.
 */
using System;
using System.Collections;
using System.Threading;
using System.IO;
using System.Runtime.CompilerServices;

using NLog;

using GALVONIA.IO;
using GALVONIA.WelraNor.ProtocolLayer.Device;
using GALVONIA.WelraNor.Utils;

namespace GALVONIA.WelraNor.ProtocolLayer {
    /// <summary>
    /// This class handles the level 1 and 2 of the protocol.
    /// </summary>
    internal class ProtocolHandler : IProtocolHandler, IDisposable {

        #region Private members
        /// <summary>
        /// One logger named after the class, shared by every instance.
        /// </summary>
        private static NLog.Logger _logger = LogManager.GetLogger(typeof(ProtocolHandler).FullName);

        private int _teleCounter = 0;

        /// <summary>
        /// Backs TeleOptimizer; in this class it is only stored and read.
        /// </summary>
        private bool _optimizer = false;

        /// <summary>
        /// Holds DeviceBase objects. Slot 0 is the router device added by Init, and the receive
        /// handler reads it directly. Every access locks SyncRoot. Dispose sets the list to null,
        /// after which GetDevice returns null and TimerRun skips its pass.
        /// </summary>
        private ArrayList _deviceList = new ArrayList();

        /// <summary>
        /// The current telegram log writer. The Communicator setter hands it to the communicator.
        /// LogWriter and both EnableSerialLog overloads replace it, first disposing the old one
        /// through DisableSerialLog.
        /// </summary>
        private IOmanTeleLogfileWriter _logFileWriter = new OmanLogFileWriter();

        /// <summary>
        /// Set once by the Communicator setter; Dispose disposes it and sets it to null.
        /// </summary>
        private ICommunication _protocolFramer;

        /// <summary>
        /// Runs as a one-shot timer (period 0), so each tick has to re-arm it with Change.
        /// </summary>
        private Timer _timer;
        /// <summary>
        /// Due time in milliseconds between the end of one timer pass and the start of the next.
        /// </summary>
        private int _timerInterval = 500;

        /// <summary>
        /// Set to true by the path overload of EnableSerialLog. Every DisableSerialLog call made
        /// from this class passes it as closeStream.
        /// </summary>
        private bool createdLogFileWriter = false;
        /// <summary>
        /// Set by the first Dispose call. Later Dispose calls then do nothing, and
        /// RiseErrorProvider_Event switches from throwing to logging.
        /// </summary>
        private bool _disposed = false;
        #endregion

        #region events
        /// <summary>
        /// Backing delegate for ReceivedTelegram. The add and remove accessors are Synchronized, so
        /// they lock on this instance, the same lock TimerRun takes.
        /// </summary>
        private ReceivedTelegram_Delegate ReceivedTelegram_Event;
        public event ReceivedTelegram_Delegate ReceivedTelegram {
            /// <summary>
            /// This occures if a telegram was received.
            /// </summary>
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { ReceivedTelegram_Event += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { ReceivedTelegram_Event -= value; }
        }

        /// <summary>
        /// Backing delegate for Connected, invoked by RiseConnected_Event.
        /// </summary>
        private Connected_Delegate Connected_Event;
        public event Connected_Delegate Connected {
            /// <summary>
            /// A device just connceted with the host.
            /// </summary>
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { Connected_Event += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { Connected_Event -= value; }
        }

        /// <summary>
        /// Backing delegate for ErrorProvider. Whether any handler is attached decides whether
        /// RiseErrorProvider_Event throws.
        /// </summary>
        private ErrorProvider_Delegate ErrorProvider_Event;
        public event ErrorProvider_Delegate ErrorProvider {
            /// <summary>
            /// This occures if the host has a problem (more infromation in EventArgs).
            /// </summary>
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { ErrorProvider_Event += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { ErrorProvider_Event -= value; }
        }
        #endregion

        #region methods
        /// <summary>
        /// ProtocolHandler constructor.
        /// </summary>
        public ProtocolHandler() {
        }

        /// <summary>
        /// This must first be initialized before the serial port can be used.
        /// </summary>
        public void Init(){
            _logger.Debug("ProtocolHandler.Init start");
            // Failures are reported through RiseErrorProvider_Event instead of being thrown. That
            // method itself throws when no handler is attached and the object is not disposed, so
            // Init can still throw.
            try {
                if (_protocolFramer != null) {
                    // If the communicator is already open, a repeated Init only logs, so no second
                    // router device is added.
                    if (_protocolFramer.IsOpen == false) {
                        DeviceBase dev = null;
                        // The router device always has serial number 0. Its type depends on the
                        // platform: RouterDevice on Windows CE, RouterDevice20 otherwise.
                        if(Environment.OSVersion.Platform == PlatformID.WinCE) dev = new RouterDevice(0, this._protocolFramer, this);
                        else dev = new RouterDevice20(0, this._protocolFramer, this);
                        
                        lock (_deviceList.SyncRoot) {
                            _deviceList.Add(dev);
                        }

                        _logger.Debug("ProtocolHandler.Init open the com port");
                        // The port is opened only after slot 0 is filled, because the receive
                        // handler reads slot 0 for login and router telegrams.
                        this._protocolFramer.Open();
                        // StartTimer creates the timer only once, so repeated Init calls do not
                        // stack timers.
                        StartTimer();
                    }else{
                        _logger.Debug("Init com port already open");
                    }
                } else {
                    _logger.Fatal("ProtocolHandler.Init: Communicator for the ProtocolHandler not set.");
                    // A missing communicator is reported as an ArgumentNullException through the
                    // error event, not thrown.
                    RiseErrorProvider_Event(new ErrorProviderEventArgs(new System.ArgumentNullException("Communicator", "ProtocolHandler.Init please set the Communicator for the ProtocolHandler.")));
                }
            } catch (Exception e1) {
                _logger.Fatal("Init exception" + e1.ToString());
                RiseErrorProvider_Event(new ErrorProviderEventArgs(e1, "ProtocolHandler.Init " + e1.ToString()));
            }
            _logger.Debug("ProtocolHandler.Init end");
        }



        /// <summary>
        /// This method is used to send data to a device through this layer.
        /// </summary>
        /// <param name="tele">The ITelegram, the ProtocolHandler sends.</param>
        public void Send(ITelegram tele) {
            _logger.Debug("ProtocolHandler.Send(ITelegram) start");
            try {
                // Type-0 telegrams carrying ACK or NAK are refused. They are logged, shown in a
                // modal message box that blocks the calling thread until it is closed, and then
                // dropped.
                if (tele is ITelegramType0) {
                    //checks if tele is telegram type 0 and sets inst to parse for faster access
                    Type0_Instruction inst = ((ITelegramType0)tele).Instruction;
                    if (inst == Type0_Instruction.ACK_INSTR || inst == Type0_Instruction.NAK_INSTR) {
                        _logger.Error("It's not allowed to send an ACK instruction or a NACK instruction!");
                        System.Windows.Forms.MessageBox.Show("It's not allowed to send an ACK instruction or a NACK instruction!", "OMCommServer", System.Windows.Forms.MessageBoxButtons.OK,
                            System.Windows.Forms.MessageBoxIcon.Warning, System.Windows.Forms.MessageBoxDefaultButton.Button1);
                        return;
                    }
                }
                //Get corresponding device
                DeviceBase dev = GetDevice(tele.SerialNumber);
                // If no device has this serial number, one inside 50000..54999 (inclusive) gets a
                // new OMBDevice, which is added to the list and then sent the telegram. For
                // example, 50123 creates one, while 49999 or 55000 goes to the error event.
                if (dev == null) {
                    if (tele.SerialNumber >= 50000 && tele.SerialNumber <= 54999) {
                        dev = new OMBDevice(tele.SerialNumber, _protocolFramer, this);

                        _logger.Debug("ProtocolHandler.Send - adding new OMB Device");
                        lock (_deviceList.SyncRoot) {
                            _deviceList.Add(dev);
                        }
                        dev.Send(tele);
                        
                    } else {
                        String msg = "No device with this serial number " + tele.SerialNumber + ". Can also happen if the router was reseted.";
                        _logger.Error("Send(ITelegram)" + msg);
                        RiseErrorProvider_Event(new ErrorProviderEventArgs(new System.ArgumentNullException("ProtocolHandler.Send: serialNumber does not exist", msg), "ProtocolLayer.Send(ITelegram)"));
                    }
                } else {
                    // Known devices get the telegram directly; the device decides how it is sent.
                    dev.Send(tele);
                }
            } catch (Exception e1) {
                // Exceptions from device sends are logged and turned into error events.
                _logger.ErrorException("ProtocolHandler.Send(ITelegram) exception: " + e1.ToString(), e1);
                RiseErrorProvider_Event(new ErrorProviderEventArgs(e1, "ProtocolHandler.Send"));
            }
            _logger.Debug("ProtocolHandler.Send(ITelegram) end");
        }

        /// <summary>
        /// Searches the list linearly under its lock and returns the first device whose
        /// SerialNumber matches. It returns null when the list is null (after Dispose), when
        /// nothing matches, or when an exception is caught and logged.
        /// </summary>
        private DeviceBase GetDevice(int serialnumber) {
            try {
                _logger.Debug("ProtocolHandler.GetDevice - start");
                if (_deviceList == null) {
                    return null;
                }
                lock (_deviceList.SyncRoot) {
                    //searches the corresponding device from the deviceList.
                    int count = _deviceList.Count;
                    DeviceBase dev = null;
                    for (int i = 0; i < count; i++) {
                        try {
                            dev = _deviceList[i] as DeviceBase;
                        } catch (Exception e) {
                            _logger.Debug("ProtocolHandler.GetDevice i="+i + " count=" + count + " _deviceList=" + ( (_deviceList == null) ? "null": "not null") + " ex=" + e.ToString());
                        }
                        if (dev == null) _logger.Fatal("ProtocolHandler.GetDevice - null device reference in _deviceList");

                        if (dev.SerialNumber == serialnumber) {
                            return dev;
                        }
                    }
                }
            } catch (Exception e) {
                _logger.Error("ProtocolHandler.GetDevice serialnumber=" + serialnumber + " ex=" + e.ToString() + "\nStackTrace = " + e.StackTrace);
            }
            _logger.Debug("ProtocolHandler.GetDevice - start");
            return null;
        }

        /// <summary>
        /// Public entry point that feeds event args straight into the receive handler, without
        /// going through the communicator.
        /// </summary>
        public void Test_ProtocolFramer_ReceivedTelegram_Event(ReceivedTelegram_EventArgs e) {
            ProtocolFramer_ReceivedTelegram_Event(this, e);
        }

        /// <summary>
        /// This method handles the ReceivedTelegram event of the serial port.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ProtocolFramer_ReceivedTelegram_Event(object sender, EventArgs e) {
            // The cast sits outside the try, so an EventArgs of any other type throws back to
            // whoever raised the event.
            ReceivedTelegram_EventArgs args = (ReceivedTelegram_EventArgs)e;
            _logger.Debug("ProtocolHandler.ProtocolFramer_ReceivedTelegram_Event snr=" + args.Telegram.SerialNumber + "; instr=" + args.Telegram.Instruction);
            
            try{
                // Dispatch uses the older TelegramType0 view, which ReceivedTelegram_EventArgs
                // builds on first access.
                switch (args.TelegramType0Data.Instruction){
                    // Host login and router telegrams always go to the slot 0 router device,
                    // whatever serial number they carry.
                    case TelegramType0.Instructions.HOST_LOGIN_INSTR :
                    case TelegramType0.Instructions.XMT_ROUTER_INSTR:
                        DeviceBase dev;
                        lock (_deviceList.SyncRoot) {
                            dev = (DeviceBase)_deviceList[0];
                            // A host login also drops every device after slot 0. For example,
                            // [router, 1200, 50001] becomes [router], and later telegrams for
                            // those serials must create their devices again.
                            if (args.TelegramType0Data.Instruction == TelegramType0.Instructions.HOST_LOGIN_INSTR && _deviceList.Count > 1) {
                                _logger.Debug("ProtocolHandler.ProtocolFramer_ReceivedTelegram_Event - Removing devices because of HOST_LOGIN_INSTR");
                                _deviceList.RemoveRange(1, _deviceList.Count - 1);
                            }
                        }
                        // The telegram is handed on after the list lock is released.
                        dev.ReceivedTelegramType0(args.Telegram);
                        return;

                    default:
                        //get the device and call the nessesary handling procedures
                        DeviceBase device = GetDevice(args.TelegramType0Data.SerialNumber);
                        if (device != null) {
                            _logger.Debug("ProtocolHandler.ProtocolFramer_ReceivedTelegram_Event - forwarding tele to device. snr=" + args.Telegram.SerialNumber + " instr=" + args.Telegram.Instruction);
                            device.ReceivedTelegramType0(args.Telegram);
                        } else if (args.TelegramType0Data.Instruction == TelegramType0.Instructions.GALVONIA_POWER_ON_INSTR || args.TelegramType0Data.Instruction == TelegramType0.Instructions.RF_PRINTER_STATUS_INSTR)
                             {

                                 // A new device is created only for power-on or printer-status
                                 // telegrams from an unknown serial. Any other instruction from an
                                 // unknown serial is logged and dropped.
                                 _logger.Debug("ProtocolHandler.ProtocolFramer_ReceivedTelegram_Event - creating new device for tele handling.");
                                 // Inside this branch the instruction test always holds, so the
                                 // data length alone picks the type: exactly 5 gives an OMTDevice,
                                 // and any other length gives a HandHeldDevice.
                                 if (args.TelegramType0Data.Data.Length != 5 && (args.TelegramType0Data.Instruction == TelegramType0.Instructions.GALVONIA_POWER_ON_INSTR ||
                                     args.TelegramType0Data.Instruction == TelegramType0.Instructions.RF_PRINTER_STATUS_INSTR) )
                                 {
                                     device = new HandHeldDevice(args.TelegramType0Data.SerialNumber, _protocolFramer, this);
                                } else {
                                     device = new OMTDevice(args.TelegramType0Data.SerialNumber, _protocolFramer, this);
                                }
                                if (device != null) {
                                    _logger.Debug("ProtocolHandler.ProtocolFramer_ReceivedTelegram_Event - adding new Device");
                                    lock (_deviceList.SyncRoot) {
                                        _deviceList.Add(device);
                                    }

                                    _logger.Debug("ProtocolHandler.ProtocolFramer_ReceivedTelegram_Event - processing device tele");
                                    // The new device is in the list before it processes its first
                                    // telegram, so a reply sent through Send finds it.
                                    device.ReceivedTelegramType0(args.Telegram);
                                }
                            } else _logger.Debug("ProtocolHandler.ProtocolFramer_ReceivedTelegram_Event - telegram ignored\n args.Telegram.Data.Length = " + args.TelegramType0Data.Data.Length);
                        break;
                }
            } catch(Exception e1) {
                // Debug.Assert only fires in debug builds. Errors here are logged and are not
                // raised through the error event.
                System.Diagnostics.Debug.Assert(false, e1.Message);
                _logger.Debug("ProtocolHandler.ProtocolHandler_ReceivedTelegram_Event ex=" + e1.ToString() + "\nStackTrace = " + e1.StackTrace);
            }
        }

        /// <summary>
        /// Do not use this method. It is only to extend by GALVONIA.
        /// </summary>
        /// <param name="serialNumber"></param>
        /// <param name="instruction"></param>
        /// <param name="data"></param>
        public void SendTelegramType0(int serialNumber, TelegramType0.Instructions instruction, GALVONIA.Collections.ByteCollection data) {
            // A null collection becomes an empty array; the bytes then go to the array overload.
            try {
                if (data != null) SendTelegramType0(serialNumber, instruction, data.GetBytes());
                else SendTelegramType0(serialNumber, instruction, new byte[0]);
            }catch(Exception e) {
                RiseErrorProvider_Event(new ErrorProviderEventArgs(e, "ProtocolHandler.SendTelegramType0"));
            }
        }

        /// <summary>
        /// sends a telegram with only one command in the data.
        /// </summary>
        /// <param name="serialNumber">The addresse (serialnumber of the device).</param>
        /// <param name="instruction">The instruction</param>
        /// <param name="data">The second byte of the instruction.</param>
        public void SendTelegramType0(int serialNumber, TelegramType0.Instructions instruction, byte[] data) {
            // Forwards the whole array, as index 0 and count data.Length.
            SendTelegramType0(serialNumber, instruction, data, 0, data.Length);
        }

        /// <summary>
        /// Do not use this method. It is only to extend by GALVONIA.
        /// </summary>
        /// <param name="serialNumber"></param>
        /// <param name="instruction"></param>
        /// <param name="data"></param>
        /// <param name="index"></param>
        /// <param name="count"></param>
        public void SendTelegramType0(int serialNumber, TelegramType0.Instructions instruction, byte[] data, int index, int count) {
            // Checks the range, takes a slice of the data, wraps it as a single command in a new
            // type-0 telegram and passes it to Send, which applies the ACK/NAK ban and the device
            // lookup.
            try {
                // A null array is treated as empty, so with index 0 and count 0 an empty command
                // is sent.
                if (data == null) data = new byte[0];
                // A count larger than the array is reported through the error event and nothing is
                // sent.
                if (count > data.Length) {
                    RiseErrorProvider_Event(new ErrorProviderEventArgs(new System.ArgumentException("ProtocolHandler.SendTelegramType0: The parameter count is greater than the length of the array."), "ProtocolHandler.SendTelegramType0: The parameter count is greater than the length of the array."));
                    return;
                }
                // Only an index greater than the length is rejected; an index equal to the length
                // passes this check.
                if (index>= data.Length+1) {
                    RiseErrorProvider_Event(new ErrorProviderEventArgs(new System.ArgumentException("ProtocolHandler.SendTelegramType0: The parameter index is greater than or equals the length of the array."), "ProtocolHandler.SendTelegramType0: The parameter index is greater than or equals the length of the array."));
                    return;
                }
                ICommand cmd;
                // The slice is count - index bytes starting at index. For example, with 6 bytes,
                // index 0 and count 6, the array is used as is. With index 1 and count 3, bytes 1
                // and 2 are copied into a new 2-byte array.
                if (count - index != data.Length) {
                    byte[] newData = new byte[count - index];
                    Buffer.BlockCopy(data, index, newData, 0, count - index);
                    cmd = ProtocolFactory.CreateCommand(newData);
                }else cmd = ProtocolFactory.CreateCommand(data);

                // The enum value is cast to Type0_Instruction for the factory.
                ITelegramType0 tele = ProtocolFactory.CreateTelegramType0(serialNumber, (Type0_Instruction)instruction);
                // The telegram carries exactly one command.
                tele.Data.Add(cmd);
                Send(tele);
            } catch(Exception e) {
                RiseErrorProvider_Event(new ErrorProviderEventArgs(e, "ProtocolHandler.SendTelegramType0"));
            }
        }

        /// <summary>
        /// Do not use this method. It is only to extend by GALVONIA.
        /// </summary>
        /// <param name="serialNumber"></param>
        /// <param name="instructionAsValue"></param>
        /// <param name="data"></param>
        public void SendTelegramType0(int serialNumber, byte instructionAsValue, GALVONIA.Collections.ByteCollection data) {
            // Same as the enum overload, but the instruction is a raw byte value.
            try {
                if (data != null) SendTelegramType0(serialNumber, instructionAsValue, data.GetBytes());
                else SendTelegramType0(serialNumber, instructionAsValue, new byte[0]);
            }catch(Exception e) {
                RiseErrorProvider_Event(new ErrorProviderEventArgs(e, "ProtocolHandler.SendTelegramType0"));
            }
        }

        /// <summary>
        /// sends a telegram with only one command in the data.
        /// </summary>
        /// <param name="serialNumber">The addresse (serialnumber of the device).</param>
        /// <param name="instructionAsValue">The instruction as a value</param>
        /// <param name="data">The second byte of the instruction.</param>
        public void SendTelegramType0(int serialNumber, byte instructionAsValue, byte[] data) {
            // Forwards the whole array, as index 0 and count data.Length.
            SendTelegramType0(serialNumber, instructionAsValue, data, 0, data.Length);
        }

        /// <summary>
        /// Do not use this method. It is only to extend by GALVONIA.
        /// </summary>
        /// <param name="serialNumber"></param>
        /// <param name="instructionAsValue"></param>
        /// <param name="data"></param>
        /// <param name="index"></param>
        /// <param name="count"></param>
        public void SendTelegramType0(int serialNumber, byte instructionAsValue, byte[] data, int index, int count) {
            // Same checks and slicing as the enum overload. The raw instruction byte goes to the
            // factory's byte overload without any cast.
            try {
                if (data == null) data = new byte[0];
                if (count > data.Length) {
                    RiseErrorProvider_Event(new ErrorProviderEventArgs(new System.ArgumentException("ProtocolHandler.SendTelegramType0: The parameter count is greater than the length of the array."), "ProtocolHandler.SendTelegramType0: The parameter count is greater than the length of the array."));
                    return;
                }
                if (index>=data.Length+1) {
                    RiseErrorProvider_Event(new ErrorProviderEventArgs(new System.ArgumentException("ProtocolHandler.SendTelegramType0: The parameter index is greater than or equals the length of the array."), "ProtocolHandler.SendTelegramType0: The parameter index is greater than or equals the length of the array."));
                    return;
                }
                ICommand cmd;
                if (count - index != data.Length) {
                    byte[] newData = new byte[count - index];
                    Buffer.BlockCopy(data, index, newData, 0, count - index);
                    cmd = ProtocolFactory.CreateCommand( newData);
                }else cmd = ProtocolFactory.CreateCommand( data);

                ITelegramType0 tele = ProtocolFactory.CreateTelegramType0(serialNumber, instructionAsValue);
                tele.Data.Add(cmd);
                Send(tele);
            } catch(Exception e) {
                RiseErrorProvider_Event(new ErrorProviderEventArgs(e, "ProtocolHandler.SendTelegramType0"));
            }
        }

        #region rise events
        /// <summary>
        /// Rises the ReceivedTelegram_Event event.
        /// </summary>
        /// <param name="e"></param>
        internal void RiseReceivedTelegram_Event(ReceivedTelegram_EventArgs e) {
            // Handlers run on the caller's thread. An exception thrown by a handler is turned into
            // an error event.
            try {
                if (ReceivedTelegram_Event != null) ReceivedTelegram_Event(e);
            } catch (Exception e1) {
                RiseErrorProvider_Event(new ErrorProviderEventArgs(e1, "ProtocolHandler.RiseReceivedTelegram_Event"));
            }
        }
        
        /// <summary>
        /// Rises the Connected_Event event.
        /// </summary>
        /// <param name="e"></param>
        internal void RiseConnected_Event(EventArgs e) {
            // Handlers run on the caller's thread. An exception thrown by a handler is turned into
            // an error event.
            try {
                if (Connected_Event != null) Connected_Event(e);
            } catch (Exception e1) {
                RiseErrorProvider_Event(new ErrorProviderEventArgs(e1, "ProtocolHandler.RiseConnected_Event"));
            }
        }

        /// <summary>
        /// Rises the ErrorProvider_Event event.
        /// </summary>
        /// <param name="e"></param>
        internal void RiseErrorProvider_Event(ErrorProviderEventArgs e) {
            // There are three outcomes. A handler that runs without error ends the call. A handler
            // that throws is rethrown, wrapped. With no handler, a new exception is thrown whose
            // inner exception is e.Exception. After Dispose, both throwing cases only log a
            // warning.
            _logger.Debug("RiseErrorProvider_Event start:");
            _logger.Warn("RiseErrorProvider_Event: {0}", e.ToString());
            if (ErrorProvider_Event != null) {
                try {
                    ErrorProvider_Event(e);
                }catch(Exception e1){
                    // A handler's exception is wrapped together with the original error message,
                    // so the caller sees both.
                    if (!_disposed) {
                        _logger.FatalException("RiseErrorProvider_Event: Exception " + e1.ToString(), e1);
                        throw new Exception("ProtocolHandler.RiseErrorProvider_Event: This message is displayed if an exception occured in your EventHandler of the ErrorProvider event.\r\n " + e.ErrorMessage, e1);
                    } else {
                        _logger.Warn("RiseErrorProvider_Event: Exception => Protocolhandler is disposed." );
                    }
                }
            } else {
                // With no handler attached, errors reported from inside catch blocks elsewhere in
                // this class still leave as exceptions.
                if (!_disposed) {
                    String msg = "ProtocolHandler.RiseErrorProvider_Event: This message occures if an error occured and the ErrorProvider isn't used.\r\n For a detailed errormessage please implement the ErrorProvider into your software." + e.ToString();
                    _logger.Fatal(msg);
                    throw new Exception(msg, e.Exception);
                } else {
                    _logger.Warn("RiseErrorProvider_Event: Errorprovider not implemented: => Protocolhandler is disposed.");
                }
            }
            _logger.Debug("RiseErrorProvider_Event end:");

        }
        #endregion


        /// <summary>
        /// Created only once. The first tick comes after _timerInterval ms, and period 0 makes it a
        /// single shot.
        /// </summary>
        private void StartTimer() {
            if(_timer==null) _timer = new Timer(this.TimerRun, null, _timerInterval, 0);
        }
        /// <summary>
        /// Re-arms a single tick _timerInterval ms from now.
        /// </summary>
        private void EnableTimer() {
            if (_timer != null) {
                lock (_timer) { 
                    if (_timer !=null) _timer.Change(_timerInterval, 0);
                }
            }
        }
        /// <summary>
        /// A due time of -1 (Timeout.Infinite) suspends the timer without disposing it.
        /// </summary>
        private void StopTimer() {
            if (_timer != null) {
                lock (_timer) { 
                    if(_timer!=null)_timer.Change(-1, 0);
                }
            }
        }
        /// <summary>
        /// Timerthread which handles transmission time and repeat period of the devicestatus
        /// </summary>
        /// <param name="o"></param>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void TimerRun(object o) {
            
            // Because the method is Synchronized on this instance, two passes never overlap. The
            // timer is stopped first, and then each device's DoTimerEvent is called in list order.
            try {
                StopTimer();
                if (_deviceList != null) {
                    int count = 0;
                    // The list lock is held for the whole pass, so Send, GetDevice and the receive
                    // handler wait until every device has run its timer work.
                    lock (_deviceList.SyncRoot) {
                        count = _deviceList.Count;
                        DeviceBase dev = null;
                        for (int i = 0; i < count; i++) {
                            if (_deviceList[i] == null) _logger.Debug("ProtocolHandler.TimerRun - _deviceList[" + i + "] is null");
                            dev = (DeviceBase)_deviceList[i];
                            if (dev == null) _logger.Fatal("ProtocolHandler.TimerRun - null device reference in _deviceList");
                            dev.DoTimerEvent();
                        }
                    }
                }
                // The timer is re-armed after the pass. If any device throws, the catch re-arms
                // it so the periodic status work goes on.
                EnableTimer();
            } catch (Exception e) {
                EnableTimer();
                _logger.Warn("ProtocolHandler.TimerRun: ex= " + e.ToString() + "; \nStackTrace = " + e.StackTrace);
                if (e.InnerException != null) {
                    _logger.Warn("\t\t\t\t\t InnerEx= " + e.InnerException.ToString() + "; \nStackTrace = " + e.InnerException.StackTrace);
                }
                // Only fires in debug builds; in release builds the exception is just logged.
                System.Diagnostics.Debug.Assert(false, e.Message);
            }
}

        #region LogfileWriter

        /// <summary>
        /// Can be null after DisableSerialLog.
        /// </summary>
        public IOmanTeleLogfileWriter LogWriter {
            get { return _logFileWriter; }
            set {
                _logger.Info("LogWriter.set: Set new IOmanTeleLogfileWriter");
                // The setter disposes the current writer first. It closes that writer's stream
                // only when the path overload of EnableSerialLog created it.
                DisableSerialLog(this.createdLogFileWriter);
                _logFileWriter = value;
            }
        }

        /// <summary>
        /// This method activats logging in the provided stream. An foreign connected IOmanTeleLogfileWriter
        /// will be disconnected and oled logstreams will be closed.
        /// </summary>
        /// <param name="logStream"></param>
        public void EnableSerialLog(Stream logStream) {
            // The new writer is opened on the caller's stream before the old writer is disposed.
            // This overload leaves createdLogFileWriter unchanged.
            OmanLogFileWriter writer = new OmanLogFileWriter();
            writer.Open(logStream);
            DisableSerialLog(this.createdLogFileWriter);
            _logFileWriter = writer;
        }

        /// <summary>
        /// This method activats logging in a logfile. An foreign connected IOmanTeleLogfileWriter
        /// will be disconnected and the oled logfiles will be closed.
        /// </summary>
        /// <param name="path">Logfile path.</param>
        /// <param name="maxFileSize">Maximal size of the logfiles</param>
        public void EnableSerialLog(string path, int maxFileSize) {
            OmanLogFileWriter writer = new OmanLogFileWriter();
            // Logs to a RingStreamWriter at the path, opened with OpenOrCreate and limited to
            // maxFileSize.
            writer.Open(new RingStreamWriter(path, FileMode.OpenOrCreate, maxFileSize));
            DisableSerialLog(this.createdLogFileWriter);
            // The flag is set after the old writer is disposed, so the old writer's disposal uses
            // the previous flag value.
            this.createdLogFileWriter = true;
            _logFileWriter = writer;
        }

        /// <summary>
        /// Disposes the current writer and clears the field. A call when no writer is set only
        /// clears the field.
        /// </summary>
        public void DisableSerialLog(bool closeStream) {
            if (_logFileWriter != null) {
                OmanLogFileWriter ownLogFileWriter = (_logFileWriter as OmanLogFileWriter);
                // Only the class's own writer type can keep the stream open. Any other
                // IOmanTeleLogfileWriter is always fully disposed.
                if(ownLogFileWriter!= null) ownLogFileWriter.Dispose(closeStream);
                else _logFileWriter.Dispose();
            }
            _logFileWriter = null;
        }

        #endregion
        #region IProtocolHandler Members

        /// <summary>
        /// Value which defines if the host uses a serial port or USB
        /// </summary>    
        internal ICommunication Communicator {
            get { return this._protocolFramer; }
            set {
                // A null value is ignored.
                if (value != null) {
                    try {
                        // Only the first non-null communicator is taken; any later assignment has
                        // no effect.
                        if (this._protocolFramer == null) {
                            // Off Windows CE the interval is 500 ms, the same as the field's
                            // starting value.
                            if(!(Environment.OSVersion.Platform == PlatformID.WinCE)) _timerInterval = 500;
                            this._protocolFramer = value;
                            // The communicator gets the writer current at this moment.
                            this._protocolFramer.LogWriter = _logFileWriter;
                            // Incoming frames from now on reach
                            // ProtocolFramer_ReceivedTelegram_Event.
                            this._protocolFramer.ReceivedData += new ReceivedDataEventHandler(this.ProtocolFramer_ReceivedTelegram_Event);
                        }
                    }catch(Exception e){
                        string msg = "ProtocolHandler.Communicator set";
                        _logger.ErrorException("Send(ITelegram) exception: " + e.ToString(), e);
                        RiseErrorProvider_Event(new ErrorProviderEventArgs(e, msg));
                    }
                }
            }
        }

        /// <summary>
        /// Only logs and stores the value here.
        /// </summary>
        public bool TeleOptimizer {
            get { return this._optimizer; }
            set {
                _logger.Info("TeleOptimizer.set Set to {0}", value);
                this._optimizer = value;
            }
        }
        #endregion

        #region IDisposable Members
        /// <summary>
        /// Dispose is called automatically when host thread stops.
        /// </summary>
        public void Dispose() {
            _logger.Debug("ProtocolHandler.Dispose start");
            // Runs once. Teardown order is log writer, timer, communicator, then each device. All
            // are set to null, so later timer passes and lookups find nothing.
            if (!_disposed) {
                _disposed = true;
                DisableSerialLog(createdLogFileWriter);
                if (_timer != null) {
                    // The timer is stopped under its own lock before being disposed, then set to
                    // null so that StartTimer, EnableTimer and StopTimer treat it as absent.
                    lock (_timer) { 
                        StopTimer();
                        _timer.Dispose();
                        _timer = null;
                    }
                }
                if (_protocolFramer != null) {
                    _protocolFramer.Dispose();
                    _protocolFramer = null;
                }
                if (_deviceList != null) {
                    // Each device is disposed under the list lock. The list is then cleared and
                    // set to null.
                    lock (_deviceList.SyncRoot) {
                      for (int i = 0; i < _deviceList.Count; i++) {
                            ((DeviceBase)_deviceList[i]).Dispose();
                      }
                      _deviceList.Clear();
                      _deviceList = null;
                    }
                }
                // Once disposed explicitly, the finalizer no longer runs.
                GC.SuppressFinalize(this);
            }
            _logger.Debug("Dispose end");

        }

        /// <summary>
        /// Runs only if Dispose was never called, and goes through the same teardown.
        /// </summary>
        ~ProtocolHandler() {
            this.Dispose();
        }
        #endregion
        #endregion
    }
}
