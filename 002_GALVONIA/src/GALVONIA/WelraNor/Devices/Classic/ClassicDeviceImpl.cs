/*
 * Core of every classic device: it sends this device's queued command list as one type-0 telegram,
 * and it reacts to telegrams from the input whose serial number matches its own. Received
 * telegrams go through OnReceivedTelegram, which turns power-on telegrams into the device version,
 * raises ReceivedTelegram and then calls Transmit, so commands queued meanwhile go out after each
 * received telegram. Transmit consumes the command list, so each batch is sent once. Subclasses
 * change the default instruction, the Send path and power-on decoding through the virtual members.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

using NLog;

using GALVONIA.WelraNor.OMCmdSequences;
using GALVONIA.WelraNor.OMCmdSequences.Classic;
using GALVONIA.WelraNor.ProtocolLayer;
using GALVONIA.WelraNor.Utils;
using GALVONIA.Utils;

namespace GALVONIA.WelraNor.Devices.Classic
{
    /// <summary>
    /// Base class of all Galvonia Classic devices
    /// </summary>
    internal class ClassicDeviceImpl : DeviceImpl, IClassicDevice
    {
        #region Member

        #region Logging

        private NLog.Logger _logger = NLog.LogManager.GetLogger("GALVONIA.WelraNor.OMDeviceManagement.ClassicDeviceImpl");

        #endregion

        /// <summary>
        /// _output and _input may be null: without _input no telegrams are received, and with a
        /// null _output Transmit throws while Send does nothing.
        /// </summary>
        protected IOMCommOut _output = null;
        protected IOMCommIn _input = null;

        private IDeviceOptions _options = null;

        #endregion

        #region constructors        
        /// <summary>
        /// Course-grained constructor. Do not use it directed, 
         /// but use <see cref="DeviceFactory">DeviceFactory</see>.
        /// </summary>
        /// <param name="devType"></param>
        /// <param name="output">
        /// Outgoing commumication interface
        /// </param>
        /// <param name="input">
        /// Incoming communication interface
        /// </param>
        /// <param name="serialNumber"></param>
        internal ClassicDeviceImpl(GALVONIADeviceType devType, int serialNumber, IOMCommOut output, IOMCommIn input,
            ITelegramType0 powerOnTele)
            : base(devType, serialNumber)
        {
            _output = output;
            
            _input = input;
            // The handler filters by serial number, so only telegrams addressed to this device
            // reach OnReceivedTelegram.
            if (_input != null)
                _input.ReceivedTelegram += new EventHandler<ReceivedTelegramEventArgs>(_input_ReceivedTelegram);

            // DecodePowerOnTele is virtual and runs here, before the body of any derived
            // constructor, so an override must not depend on state that a derived constructor
            // sets.
            if (powerOnTele != null)
                DecodePowerOnTele(powerOnTele);
        }
        #endregion

        #region Transmit/Send functions

        /// <summary>
        /// Instruction used by the parameterless Transmit; OMB and the routing devices return
        /// ROUTER_CMD_INSTR instead.
        /// </summary>
        protected virtual Type0_Instruction GetDefaultInstruction()
        {
            return Type0_Instruction.ASCII_SCREEN_INSTR;
        }

        /// <summary>
        /// Stays null unless a subclass decodes options from a power-on telegram (Leo2Device,
        /// MaxDevice) or a caller sets it through the public setter.
        /// </summary>
        public IDeviceOptions Options
        {
            get
            {
                return _options;
            }
            set
            {
                _options = value;
            }
        }

        /// <summary>
        /// Creates a <see cref="ITelegramType0">ITelegramType0</see>
        /// ased on the given instruction.
        /// </summary>
        /// <param name="instr"></param>
        /// <returns></returns>
        protected ITelegramType0 CreateTelegram(Type0_Instruction instr)
        {
            return ProtocolFactory.CreateTelegramType0(SerialNumber, instr);
        }

        /// <summary>
        /// Transmitt all <see cref="ICommand">commands</see>
        /// using the <see cref="GetDefaultInstruction">default instruction</see>.
        /// </summary>
        public override bool Transmit()
        {
            return Transmit(GetDefaultInstruction());
        }

        /// <summary>
        /// Transmitt all <see cref="ICommand">commands</see> in one
        /// <see cref="ITelegram">telegram</see> using the specified instruction       
        /// </summary>
        /// <param name="instr"></param>
        public virtual bool Transmit(Type0_Instruction instr)
        {
            // A missing output is an error, but a missing or empty command list only returns false
            // and sends nothing.
            if (_output == null)
                throw new Exception("DeviceImpl._sendTarget has not to be null! Contact the Galvonia Supprot");

            if (Commands == null)
            {
                _logger.Debug("DeviceImpl.Transmit: no commands --> Transmitt is ignored");
                return false;
            }

            if (Commands.CommandList == null)
            {
                _logger.Debug("DeviceImpl.Transmit: no commands --> Transmitt is ignored");
                return false;
            }

            if (Commands.CommandList.Count == 0)
            {
                _logger.Debug("DeviceImpl.Transmit: no data --> Transmitt is ignored");
                return false;
            }

            ITelegramType0 type0Tele = CreateTelegram(instr);
            if (type0Tele != null)
            {                
                if (type0Tele.Instruction == Type0_Instruction.MACRO_DEFINE)
                {
                    // A macro definition needs its length right after the macro number. When the
                    // first command is that single number byte, a length byte equal to the rest of
                    // the data is inserted at index 1. Example: a macro number plus 10 data bytes
                    // gives RawDataLength 11, so the byte 10 is inserted. A length of 237 or more
                    // throws instead.
                    if (Commands.CommandList[0].RawDataLength == 1 /* Is there a Macro-Number defined yet? */)
                    {
                        int macroLength = Commands.CommandList.RawDataLength - 1;
                        if (macroLength < 237)
                        {
                            ICommand lengthCmd = ProtocolFactory.CreateCommand(new byte[] { ((byte)macroLength) });
                            Commands.CommandList.Insert(1, lengthCmd);
                        }
                        else
                        {
                            // CancelResponse installs an empty list before the exception, so a
                            // later Transmit cannot send the rejected macro.
                            CancelResponse();
                            string msg = "You are only allowed to build macros with a length of 236 bytes maximum." +
                                " Your macro had a length of " + macroLength.ToString() + ". The macro definition has been completely ignored.";
                            _logger.Error(msg);                            
                            throw new ArgumentOutOfRangeException("Macro length", msg);
                        }
                    }
                }                
                type0Tele.Data = Commands.CommandList;
                Send(type0Tele);
            }
            else
                throw new Exception("Not able to create a new Telegram for the device type " +
                    DeviceType + " with instr " + instr + ". Call your Galvonia Support!");

            // Clearing the list after sending makes further Transmit calls return false until new
            // commands are queued.
            Commands.CommandList = null;     
            return true;
        }

        /// <summary>
        /// Responsible to send output for this device.
        /// </summary>
        /// <param name="type0Tele"></param>
        protected virtual void Send(ITelegramType0 type0Tele)
        {
            if (_output != null)
            {
                Debug.WriteLine("Sending " + type0Tele.Data.RawDataLength + " DataBytes to the client. Tele=" + type0Tele.ToString());

                _output.Send(type0Tele);
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Replays a power-on telegram through the normal receive path, which updates the version,
        /// raises ReceivedTelegram and calls Transmit. It throws if the telegram carries another
        /// serial number.
        /// </summary>
        internal void ReProcessPowerOnTele(ITelegramType0 powerOnTele)
        {
            Debug.Assert(powerOnTele != null);
            Debug.Assert(powerOnTele.TelegramData != null);
            
            if (SerialNumber != powerOnTele.SerialNumber)
                throw new Exception("The devices serial number does not match the one of the powerOnTele!");

            ReceivedTelegramEventArgs args = new ReceivedTelegramEventArgs(powerOnTele);
            _input_ReceivedTelegram(this, args);
        }

        /// <summary>
        /// Handler for the input: telegrams for other serial numbers are ignored.
        /// </summary>
        private void _input_ReceivedTelegram(object sender, ReceivedTelegramEventArgs e)
        {            
            if (e.Telegram.SerialNumber == this.SerialNumber)
            {
                OnReceivedTelegram(e.Telegram);
            }
        }

        /// <summary>
        /// The order matters. The version is updated before subscribers see the telegram, and
        /// Transmit runs last, so commands that handlers queue go out immediately.
        /// </summary>
        protected virtual void OnReceivedTelegram(ITelegram telegram)
        {
            if (telegram is ITelegramType0)
            {
                ITelegramType0 tele0 = (ITelegramType0)telegram;
                if (tele0.Instruction == Type0_Instruction.GALVONIA_POWER_ON_INSTR)
                    DecodePowerOnTele(tele0);
            }

            if (_ReceivedTelegram != null)
                _ReceivedTelegram(this, new ReceivedTelegramEventArgs(telegram));

            Transmit();
        }

        #region event ReceivedTelegram
        /// <summary>
        /// Synchronized accessors lock this instance while the handler delegate is combined or
        /// removed.
        /// </summary>
        public event EventHandler<ReceivedTelegramEventArgs> ReceivedTelegram
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                _ReceivedTelegram += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                _ReceivedTelegram -= value;
            }
        }

        private EventHandler<ReceivedTelegramEventArgs> _ReceivedTelegram;

        #endregion

        /// <summary>
        /// Takes the first two data bytes as major and minor version numbers; for example, bytes 2
        /// and 5 give version 2.5.
        /// </summary>
        protected virtual void DecodePowerOnTele(ITelegramType0 powerOnTele)
        {
            Debug.Assert(powerOnTele.Instruction == Type0_Instruction.GALVONIA_POWER_ON_INSTR);
            SetVersion(new Version(powerOnTele.TelegramData[0], powerOnTele.TelegramData[1]));
        }

        /// <summary>
        /// Discards queued commands by installing a new empty list from ProtocolFactory.
        /// </summary>
        public void CancelResponse()
        {
            CommandsInterface.CommandList = ProtocolFactory.CreateCommandList();            
        }

        #endregion
    }
}
