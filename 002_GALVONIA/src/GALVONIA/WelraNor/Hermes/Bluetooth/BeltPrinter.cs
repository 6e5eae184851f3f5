namespace GALVONIA.WelraNor.Hermes.Bluetooth
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using GALVONIA.Hermes.Basic;
    using GALVONIA.WelraNor.Devices.Hermes;
    using GALVONIA.WelraNor.Hermes.Commands;
    using GALVONIA.WelraNor.ProtocolLayer;
    using GALVONIA.WelraNor.Utils;

    class BeltPrinter : BaseBlueToothService, IBeltPrinter
    {
        /// <summary>
        /// Command protocol for this service.
        /// </summary>
        private class Commands
        {
            private int _subSystemId = 0;
            private ICommandList _commandList = ProtocolFactory.CreateCommandList();
            private List<byte> _currentCommand = new List<byte>();

            public Commands(int subSystemId)
            {
                _subSystemId = subSystemId;
            }

            private void FinalizeCurrentCommand()
            {
                // The length byte and then the command code are both inserted at index 0, giving
                // [PRINTERCMD, length, payload]. For example, 3 payload bytes become [PRINTERCMD,
                // 3, b0, b1, b2].
                _currentCommand.Insert(0, (byte)_currentCommand.Count);
                _currentCommand.Insert(0, (byte)BluetoothBeltPrinterCommand.Send);
                _commandList.Add(ProtocolFactory.CreateCommand(_currentCommand));
                _currentCommand = new List<byte>();
            }
            public bool Empty
            {
                // Counts buffered bytes that are not finalized yet, not only finished commands.
                get { return (_commandList.Count == 0 && _currentCommand.Count == 0); }
            }

            /// <summary>
            /// Adds a byte sequence to the <see cref="CommandList"/>. 
            /// </summary>
            /// <param name="printerCommand">byte sequence to add to command list</param>
            /// <remarks>
            /// The given byte sequence must contain an <b>ready to use</b> sequence of printer commands.
            /// It is NOT checked, nor parsed. Therefore the byte sequence may NOT be longer than 230 byte!!!.
            /// </remarks>
            /// <example>
            /// <code>
            /// // create 'LINE FEED' command
            /// List&lt;byte&gt; printerCmd = new List&lt;byte&gt;(1);
            /// printerCmd.Add(0x0a);
            /// // add the 'LINEFEED' command to the command list
            /// myBeltPrinter.AddPrinterCommand(printerCmd);
            /// </code>
            /// </example>
            public void AddPrinterCommand(List<byte> printerCommand)
            {
                // check given parameters
                Debug.Assert(printerCommand.Count < MAX_PRINTER_COMMANDS_LENGTH);
                // add new command to list
                if (_currentCommand.Count + printerCommand.Count > MAX_PRINTER_COMMANDS_LENGTH)
                    FinalizeCurrentCommand();
                // Blocks are split only between commands, never inside one. For example, with 200
                // bytes buffered, adding 40 flushes the 200 and starts a new block holding 40.
                _currentCommand.AddRange(printerCommand);
            }

            /// <summary>
            /// Removes all printer commands from <see cref="CommandList"/>
            /// </summary>
            public void Clear()
            {
                _commandList.Clear();
            }

            /// <summary>
            /// Obtains whole contained printer command list.
            /// </summary>
            public ICommandList CommandList
            {
                get
                {
                    // Reading this property flushes pending bytes into a block, so the getter
                    // changes state.
                    if (_currentCommand.Count > 0)
                        FinalizeCurrentCommand();
                    return _commandList;
                }
            }
        }
        /// <summary>
        /// In one Telegram it is only possible to send max 230 command Bytes 
        /// to the printer (Alto block size).
        /// </summary>
        private const int MAX_PRINTER_COMMANDS_LENGTH = 230;

        /// <summary>
        /// Max number of TAB command which can be transmitted in one packet
        /// </summary>
        private const int MAX_NUMBER_TABS = 10;

        /// <summary>
        /// contained device reference
        /// </summary>
        private IHermesDevice _device = null;

        private BeltPrinter.Commands _commands = null;

        /// <summary>
        /// Backing variable to event <see cref="Result"/>
        /// </summary>
        private EventHandler _result;
       
        private BeltPrinterJob _runningJob = null;

        #region Ctors
        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="device"></param>
        /// <param name="bluetoothService"></param>
        /// <param name="subSystemId"></param>
        internal BeltPrinter(IHermesDevice device, BluetoothService bluetoothService, int subSystemId)
            : base(bluetoothService, subSystemId)
        {
            this._commands = new Commands(subSystemId);
            this._device = device;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Provide handling for telegrams received from the client
        /// </summary>
        internal override void ClientTelegramReceived(ICommandBlock commandBlock)
        {
            if (!this.ThisIsUsable)
            {
                return;
            }

            // check for our sub service id
            if (commandBlock.ID == this.ID)
            {
                // get command type (1st byte)
                byte[] data = commandBlock.Commands.RawData;
                // The first byte selects the command. An empty payload would throw here.
                BlueToothBeltPrinterEvent cmd = (BlueToothBeltPrinterEvent)data[0];

                // branch on command type
                switch (cmd)
                {
                        // Result ?
                    case BlueToothBeltPrinterEvent.PrintOutJobResponse:
                        // yep
                        int index = 2;
                        // With no subscriber the result is dropped without being decoded.
                        if (this._result != null)
                        {
                            // Index 2 skips the command byte and the byte after it. The code is
                            // read from two bytes, data[2] and data[3].
                            BeltPrinterJobResultCode errorcode = (BeltPrinterJobResultCode)FromToBytes.Bytes2ToInt32(data, ref index);
                            // build event arguments
                            BeltprinterEventArgs args = new BeltprinterEventArgs(errorcode);
                            // pass event to client
                            this._result(this, args);
                        }
                        break;

                    // unknown 
                    default:
                        Console.WriteLine("Unhandled command " + data[0].ToString("X") + " received for Bluetooth-BeltPrinter");
                        break;
                }
            }
            else
            {
                // Telegrams carrying another subsystem id are only logged, never processed.
                Console.WriteLine("BeltPrinter " + this.ID.ToString() + " received telegram for id " + commandBlock.ID.ToString());
            }
        }
        #endregion
       

        /// <summary>
        /// signals result of the transmitted macro
        /// </summary>
        internal event EventHandler Result
        {
            add
            {
                this._result += value;
            }
            remove
            {
                this._result -= value;
            }
        }

        #region Protected Methods
        /// <summary>
        /// Transmits the commands of the running job
        /// </summary>
        internal override void PreTransmit()
        {
            if (_runningJob != null)
            {
                // Moves the job's blocks into the device command list just before sending.
                _runningJob.Transmit();
            }
        }

        #endregion Protected Methods

        /// <summary>
        /// Adds a printer command to the contained command list
        /// </summary>
        /// <param name="printerCommand"></param>
        internal void AddPrinterCommand(List<byte> printerCommand)
        {
            _commands.AddPrinterCommand(printerCommand);
        }

        #region IBTService Members

        BTServiceType IBTService.BTServiceType
        {
            get
            {
                return BTServiceType.BELTPRINTER;
            }
        }

        #endregion

        #region IBeltPrinter Members

        public IBeltPrinterMacro CreateBeltPrinterMacro()
        {
            // Each macro gets its own command object, independent of the running job.
            return new BeltPrinterMacro(_device) { Commands = new BeltPrinterMacroCommands(this.ID) };
        }

        public IBeltPrinterJob CreateBeltPrinterJob()
        {
            // Only one job can exist at a time. A new one can be created only after the previous
            // job is closed.
            if (_runningJob != null)
                throw new InvalidOperationException("Job may only be created once");
            _runningJob = new BeltPrinterJob(this, _device, this);
            _runningJob.JobClosedEventHandler += new EventHandler(mc_JobClosedEventHandler);
            _runningJob.Commands = new BeltPrinterCommands(this.ID);
            ((BeltPrinterCommands)((IJob<IBeltPrinterCommands, BeltprinterEventArgs>)_runningJob).Commands).ClearBuffer();
            return _runningJob;
        }

        void mc_JobClosedEventHandler(object sender, EventArgs e)
        {
            // Removing a newly created delegate works because delegates compare equal by target
            // and method.
            _runningJob.JobClosedEventHandler -= new EventHandler(mc_JobClosedEventHandler);
            _runningJob = null;
        }
        #endregion
    }
}
