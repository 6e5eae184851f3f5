using System;
using System.Text;
using System.Diagnostics;

using GALVONIA.WelraNor.Utils;

namespace GALVONIA.WelraNor.ProtocolLayer
{
	/// <summary>
	/// Represents a TelegramType0.
	/// This class is used to build a telegram type 0 when sending information
	/// down to the terminal from the MCP.
	/// 
	/// The content of a telegram type can be found in the OM-ICS
	/// Spec.
	/// </summary>
	internal class TelegramType0 : TelegramBase
	{
        /// <summary>
        /// The raw data received from the telegram including protocol headers (mostly send to a telegram)
        /// </summary>
        private byte[] _dataWithoutProtocolHeader;
		/// <summary>
		/// The raw data received from the telegram excluding protocol and application headers (mostly received from a telegram)
		/// </summary>
		private byte[] _dataWithoutHeader;

		/// <summary>
		/// The telegramnumber of the telegram
		/// </summary>
		private byte _telegramNumber = 0;

		/// <summary>
		/// The instruction of the telegram
		/// </summary>
		private Instructions _instruction = Instructions.UNKNOWN;

		// Cache this value. It is initialized at wrong time...
		private byte _instructionAsValue;


        #region Constructors

        /// <summary>
		/// Constructs a TelegramType0 from a rawdata array. The array must contain at least
		/// 9 elements and represent the type 0 telegram
		/// </summary>
		/// <param name="data">A byte array representing the data field in a telegram.</param>
		/// <exception cref="System.InvalidCastException">Is thrown if the received data is not a type 0 telegram.</exception>
		/// <exception cref="System.ArgumentException">Is thrown if the array does not contain at least 9 elements.</exception>
		public TelegramType0(byte[] data)
            : base(data)
		{
            // TelegramType is read by the base constructor from the raw data, so the check has to
            // run after base(data) and before any byte beyond the header is touched.
            if (this.TelegramType != 0)
            {
                throw new System.InvalidCastException("TelegramType0.TelegramType0: The received telegram data is not a TelegramType0.\r\n Type of received telegram: " + this.TelegramType.ToString());
            }

            // Nine bytes is the minimum because GetTelegramNumber and GetTelInstructionAsValue
            // read index 5 and 6, and the header copies subtract 6 and 9 from the length.
            if (_rawProtocolData.Length >= 9)
            {
                // Offsets in _rawProtocolData are 2 higher than in a built telegram: the telegram
                // number sits at 5 here but at 3 in newRawData from Init.
                _telegramNumber = TelegramType0.GetTelegramNumber(_rawProtocolData);
                this.InstructionAsValue = TelegramType0.GetTelInstructionAsValue(_rawProtocolData);

				//some initialisation
                if(_dataWithoutProtocolHeader == null)
                    _dataWithoutProtocolHeader = new byte[_rawProtocolData.Length - 6];
                
				// Skips the first 4 bytes and the last 2, so a 12 byte telegram gives 6 bytes
				// starting at offset 4.
				Buffer.BlockCopy(_rawProtocolData, 4, _dataWithoutProtocolHeader, 0, _rawProtocolData.Length - 6);

                if(_dataWithoutHeader == null)
                    _dataWithoutHeader = new byte[_rawProtocolData.Length - 9];
				// Skips 7 header bytes and the 2 trailing bytes, so a 12 byte telegram gives 3
				// payload bytes; a 9 byte telegram gives an empty array, not null.
				Buffer.BlockCopy(_rawProtocolData, 7, _dataWithoutHeader, 0, _rawProtocolData.Length - 9);
			}
			else
				throw new ArgumentException("TelegramType0.TelegramType0: A correct telegram of type 0 contains at least 11 bytes.", "TelegramType0.TelegramType0:byte[] data");
		}

		/// <summary>
		/// Constructs a type 0 telegram using defined header values. 
		/// Mainly used when creating telegrams for transmission.
		/// </summary>
		/// <param name="serialnumber">The serialnumber of the originator</param>
		/// <param name="telegramnumber">The transaction number to be used for identification of the transaction</param>
		/// <param name="instructionCode">The internal Instruction code to use.</param>
		/// <param name="data">The raw data of the telegram</param>
		public TelegramType0(int serialnumber, byte telegramnumber, Instructions instructionCode, byte[] data)
		{
			// Takes the whole array, so data must not be null; an empty array gives a 5 byte
			// telegram with only the header.
			Init(serialnumber, telegramnumber, instructionCode, data, 0, data.Length);
		}

		/// <summary>
		/// Constructs a type 0 telegram using defined header values. The data are 
		/// indirect transfered to be used as the data field of the telegram.
		/// 
		/// Mainly used when creating telegrams for transmission.
		/// </summary>
		/// <param name="serialnumber">The serialnumber of the originator</param>
		/// <param name="telegramnumber">The transaction number to be used for identification of the transaction</param>
		/// <param name="instructionCode">The internal Instruction code to use.</param>
		/// <param name="data">The raw data of the telegram</param>
		/// <param name="index">The offset in data to start reading from</param>
		/// <param name="count">The number of bytes to read from data for the telegram.</param>
		public TelegramType0(int serialnumber, byte telegramnumber, Instructions instructionCode, byte[] data, int index, int count)
		{
			Init(serialnumber, telegramnumber, instructionCode, data, index, count);
		}

		/// <summary>
		/// Constructs a type 0 telegram without data using defined header values.
		/// 
		/// Mainly used when creating telegrams for transmission.
		/// </summary>
		/// <param name="serialNumber">The serialnumber of the originator</param>
		/// <param name="telegramnumber">The transaction number to be used for identification of the transaction</param>
		/// <param name="instruction">The internal Instruction code to use.</param>
		public TelegramType0(int serialNumber, byte telegramnumber, Instructions instruction)
		{
			// An empty array keeps Data non-null, so ToString and Data.Length readers still work
			// on a telegram without payload.
			Init(serialNumber, telegramnumber, instruction, new byte[0], 0, 0);
		}

		/// <summary>
		/// Layout of the built telegram: bytes 0-1 serial number low byte first, 2 always 0, 3
		/// telegram number, 4 instruction, then count data bytes.
		/// </summary>
		private void Init(int serialnumber, byte telegramnumber, Instructions instructionCode, byte[] data, int index, int count)
		{
            // On construction the field is always null, so the array is sized to exactly count and
            // BlockCopy fills it completely.
            if (_dataWithoutHeader == null)
                _dataWithoutHeader = new byte[count];
			_serialNumber = serialnumber;
			Buffer.BlockCopy(data, index, _dataWithoutHeader, 0, count);

            // Five header bytes plus the data; with count 3 the result is 8 bytes long.
            byte[] newRawData = new byte[count + 5];

            // create customer address (SerialNumber (pre-header))
			newRawData[0] = (byte)(_serialNumber & 0xFF);
            // Only the low 16 bits of the serial number are stored: 0x12345 becomes 0x45, 0x23.
            newRawData[1] = (byte)(_serialNumber >> 8);
			// Message content
			_telegramType = 0;
			// protocol header
            newRawData[2] = 0x00;		// always 0

			// The telegram number is kept in the field as well so TelegramNumber matches byte 3.
			_telegramNumber = newRawData[3] = telegramnumber;	//transaction number. Value is random

			// Setting through InstructionAsValue keeps _instruction and _instructionAsValue in
			// step; an undefined code leaves _instruction as UNKNOWN.
			this.InstructionAsValue = (byte) instructionCode;
            // This writes the enum, so an undefined instruction code is sent as 0xFF; the byte
            // overload below writes _instructionAsValue instead.
            newRawData[4] = (byte)_instruction;

			// Copy data
			Buffer.BlockCopy(data, index, newRawData, 5, count);

            // Despite the name, this array starts with the serial number bytes, as
            // DataWithoutProtocolHeader exposes it.
            _dataWithoutProtocolHeader = newRawData;
		}

        /// <summary>
        /// Constructs a type 0 telegram using defined header values. 
        /// Mainly used when creating telegrams for transmission.
        /// </summary>
        /// <param name="serialnumber">The serialnumber of the originator</param>
        /// <param name="telegramnumber">The transaction number to be used for identification of the transaction</param>
        /// <param name="instructionAsValue">The internal Instruction code to use.</param>
        /// <param name="data">The raw data of the telegram</param>
        public TelegramType0(int serialnumber, byte telegramnumber, byte instructionAsValue, byte[] data)
        {
            Init(serialnumber, telegramnumber, instructionAsValue, data, 0, data.Length);
        }

        /// <summary>
        /// Constructs a type 0 telegram using defined header values. The data are
        /// indirect transfered to be used as the data field of the telegram.
        /// 
        /// Mainly used when creating telegrams for transmission.
        /// </summary>
        /// <param name="serialnumber">The serialnumber of the originator</param>
        /// <param name="telegramnumber">The transaction number to be used for identification of the transaction</param>
        /// <param name="instructionAsValue">The internal Instruction code to use.</param>
        /// <param name="data">The raw data of the telegram</param>
        /// <param name="index">The offset in data to start reading from</param>
        /// <param name="count">The number of bytes to read from data for the telegram</param>
        public TelegramType0(int serialnumber, byte telegramnumber, byte instructionAsValue, byte[] data, int index, int count)
        {
            Init(serialnumber, telegramnumber, instructionAsValue, data, index, count);
        }

        /// <summary>
        /// Constructs a type 0 telegram without data using defined header values.
        /// 
        /// Mainly used when creating telegrams for transmission.
        /// </summary>
        /// <param name="serialNumber">The serialnumber of the originator</param>
        /// <param name="telegramnumber">The transaction number to be used for identification of the transaction</param>
        /// <param name="instructionAsValue">The internal Instruction code to use.</param>
        public TelegramType0(int serialNumber, byte telegramnumber, byte instructionAsValue)
        {
            Init(serialNumber, telegramnumber, instructionAsValue, new byte[0], 0, 0);
        }

        /// <summary>
        /// Same layout as the enum overload, but the raw byte is sent unchanged even when it is not
        /// a defined Instructions value.
        /// </summary>
        private void Init(int serialnumber, byte telegramnumber, byte instructionAsValue, byte[] data, int index, int count)
        {
            if (_dataWithoutHeader == null)
                _dataWithoutHeader = new byte[count];
            _serialNumber = serialnumber;
            Buffer.BlockCopy(data, index, _dataWithoutHeader, 0, count);

            byte[] newRawData = new byte[count + 5];

            // create customer address (SerialNumber (pre-header))
            newRawData[0] = (byte)(_serialNumber & 0xFF);
            newRawData[1] = (byte)(_serialNumber >> 8);
            // Message content
            _telegramType = 0;
            // protocol header
            newRawData[2] = 0x00;		// always 0

            _telegramNumber = newRawData[3] = telegramnumber;	//transaction number. Value is random

            this.InstructionAsValue = instructionAsValue;
            // Using the cached byte keeps unknown instruction codes intact on the wire.
            newRawData[4] = _instructionAsValue;

            // Copy data
            Buffer.BlockCopy(data, index, newRawData, 5, count);

            _dataWithoutProtocolHeader = newRawData;
        }
        #endregion

        #region Static methods

        /// <summary>
        /// Reads from the received raw layout, so tele must have at least 6 bytes.
        /// </summary>
        internal static byte GetTelegramNumber(byte[] tele)
		{
            return tele[5];
		}

		internal static Instructions GetTelInstruction(byte[] tele)
		{
			return (Instructions) tele[6];
		}

        /// <summary>
        /// Reads from the received raw layout, so tele must have at least 7 bytes.
        /// </summary>
        internal static byte GetTelInstructionAsValue(byte[] tele)
		{
			return tele[6];
        }

        #endregion

        #region Interface Properties

        internal byte TelegramNumber
        {
            get { return _telegramNumber; }
            set { _telegramNumber = value; }
        }

        /// <summary>
		/// Gets/Sets the instruction of the telegram from an enumeration
		/// </summary>
		public Instructions Instruction
        {
            get { return _instruction; }
            // Both fields are written so InstructionAsValue always returns the same code.
            set 
            { 
                _instruction = value;
                _instructionAsValue = (byte)value;
            }
        }

        /// <summary>
        /// Gets/Sets the instruction of the telegram as an integer
        /// </summary>
        public byte InstructionAsValue
		{
            get { return _instructionAsValue; }
			set 
			{
                // _instruction is reset first so a value not in the enum never leaves a stale
                // instruction behind.
                try
                {
                    _instruction = Instructions.UNKNOWN;
                    if (Enum.IsDefined(typeof(Instructions), value))
                        _instruction = (Instructions)value;
                    _instructionAsValue = value;
                }
                catch (Exception e)
                {
                    Debug.WriteLine(e.Message);
                }
			}
		}

        internal byte[] DataWithoutProtocolHeader
        {
            get { return _dataWithoutProtocolHeader; }
        }

        /// <summary>
		/// Gets the raw data within a telegram (excluding any protcol or application headers).
		/// </summary>
		/// <value>
		/// A byte[] wrapping the raw data of the telegram (excluding any protcol or application headers).
		/// </value>
		public byte[] Data
        {
            get { return _dataWithoutHeader; }
        }
        #endregion

        #region ToString override
        /// <summary>
		/// A String representation of the object.
		/// 
		/// Mainly used for debugging.
		/// </summary>
		/// <returns>A String representation of this object.</returns>
		public override string ToString()
		{
            try
            {
                StringBuilder strB = new StringBuilder();

                strB.Append("SerialNumber: " + this.SerialNumber + " ");
                strB.Append("TelegramType: " + this.TelegramType + " ");
                strB.Append("TelegramNumber: " + this.TelegramNumber + " ");
                strB.Append("TelegramInstruction: " + this.InstructionAsValue + " ");
                strB.Append("Data: ");
                // Tag data starting with 0xFD is not dumped so encrypted payload never reaches the
                // log; an empty Data throws here and the catch returns the message.
                if (InstructionAsValue == (byte)Instructions.TAG_DATA_INSTR && Data[0] == 0xFD)
                {
                    strB.Append("ENCRYPTED INFORMATION");
                }
                else
                {
                    for (int i = 0; i < Data.Length; ++i)
                    {
                        strB.Append(Data[i].ToString("X"));
                        strB.Append(" ");
                    }
                }
                return strB.ToString();
            }
            catch (Exception ex)
            {
                Debug.Assert(false, "TelegramType0.ToString: " + ex.Message);
                return ex.Message;
            }
        }
        #endregion

        #region Types
        /// <summary>
        /// GALVONIA_POWER_ON_INSTR and TERMINAL_POWER_ON_INSTR share 0x30, so a cast from 0x30
        /// gives whichever of the two the runtime picks; compare values rather than names.
        /// </summary>
        internal enum Instructions: byte
		{
			HERMES_DATA_INSTR   = 0x08,
			ASCII_SCREEN_INSTR  = 0x10,
			KEYB_INSTR          = 0x20,
			KEYB_STRING_INSTR   = 0x21,
			TAG_DATA_INSTR      = 0x22,
			SCAN_DATA_INSTR     = 0x23,
			BLUETOOTH_INSTR		= 0x24,
			COM_DATA_INSTR      = 0x28,
			COM_STATUS_INSTR    = 0x29,
			COM_READY_INSTR     = 0x2A,
			COM_TIMEOUT_INSTR   = 0x2B,
			MACRO_DEFINE        = 0x2C,
			PROGRAM_KEY_INSTR	= 0x2D,
			GALVONIA_POWER_ON_INSTR = 0x30,
			TERMINAL_POWER_ON_INSTR = 0x30,
			RF_PRINTER_STATUS_INSTR = 0x33,
			GALVONIA_POWER_OFF_INSTR = 0x34,
			ACK_INSTR = 0x40,
			NAK_INSTR = 0x41,
			HOST_LOGIN_INSTR = 0x60,
			IGNORE_ME_BOOT_REQUEST  = 0x63,
			RESET_GALVONIA_INSTR = 0x65,
			ROUTER_CMD_INSTR      = 0x70,
			XMT_ROUTER_INSTR       = 0x71,
			DATA_INSTR = 0x8F,
			FAX_DATA_INSTR = 0x90,
			OM_STATUS_INSTR = 0x91,
			GET_VERSION_INSTR = 0xF6,
			XMT_VERSION_INSTR = 0xF7,
			XMT_MACRO_CHECKSUM_INSTR = 0xFC,
			UNKNOWN             = 0xFF
		}
		 
		internal enum RouterSubCommand: byte
		{
		   SYSTEM_RESET          = 0x00,
		   SET_CHANNEL_NR        = 0x01,
		   WRITE_FLASH           = 0x80,
		   GET_BASE_STATIONS_SNR = 0x81,
		   GET_SOFTWARE_VERSION  = 0x82,
		   GET_CHANNEL_NR        = 0x83
		}
		#endregion
    }
}
