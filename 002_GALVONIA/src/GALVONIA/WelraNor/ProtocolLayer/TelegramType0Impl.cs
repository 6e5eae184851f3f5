/*
 * Implements the type-0 telegram: one instruction byte, an 8-bit telegram number and a payload
 * built from the command list's raw bytes. CreateTelegram encodes it into a framed, DLE-doubled,
 * checksummed packet, and CreateTeleOutOfReceivedData parses a received frame back. The XML
 * methods write and read the same fields. Split uses FlattenCommands and the virtual
 * CreateTelegramForSplit to pack an oversized command list into several telegrams under a size
 * limit. Subclasses change the limit, payload and part type through the virtual members.
 */
using System;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using GALVONIA.WelraNor.Utils;

namespace GALVONIA.WelraNor.ProtocolLayer
{
    class TelegramType0Impl : TelegramImpl, ITelegramType0
    {
        #region private members

        private NLog.Logger _logger = NLog.LogManager.GetLogger("GALVONIA.WelraNor.ProtocolLayer.TelegramType0Impl");
        /// <summary>
        /// Enum view of _type0InstructionValue; it stays UNKNOWN for byte values not defined in
        /// Type0_Instruction.
        /// </summary>
        private Type0_Instruction _type0Instruction = Type0_Instruction.UNKNOWN;
        private byte _type0InstructionValue = 0;
        private byte _telegramNumber = 0;

        private byte[] _telegramData = new byte[0];

        #endregion

        public TelegramType0Impl()
            : base()
        {
        }

        /// <summary>
        /// UNKNOWN is refused here and in the Instruction setter, while the byte constructor below
        /// accepts any value.
        /// </summary>
        public TelegramType0Impl(int serialNumber, Type0_Instruction instruction)
            : base(serialNumber)
        {
            if (instruction == Type0_Instruction.UNKNOWN)
            {
                _logger.Error("It's not allowed to use the \"UNKNOW\" - Instructioncode to set as \"Type0_Instruction\"!");
                throw new NotSupportedException("It's not allowed to use the \"UNKNOW\" - Instructioncode to set as \"Type0_Instruction\"!");
            }
            Type0InstructionAsValue = (byte)instruction;

        }

        public TelegramType0Impl(int serialNumber, byte instructionAsValue)
            : base(serialNumber)
        {
            Type0InstructionAsValue = instructionAsValue;
        }

        ~TelegramType0Impl()
        {
        }

        /// <summary>
        /// The getter can still return UNKNOWN after an undefined byte was set through
        /// Type0InstructionAsValue.
        /// </summary>
        public Type0_Instruction Instruction
        {
            get
            {
                return _type0Instruction;
            }
            set
            {
                if (value == Type0_Instruction.UNKNOWN)
                {
                    _logger.Error("It's not allowed to use the \"UNKNOW\" - Instructioncode to set as \"Type0_Instruction\"!");
                    throw new NotSupportedException("It's not allowed to use the \"UNKNOW\" - Instructioncode to set as \"Type0_Instruction\"!");
                }
                Type0InstructionAsValue = (byte)value;
            }
        }

        public byte Type0InstructionAsValue
        {
            get
            {
                return _type0InstructionValue;
            }
            set
            {
                // The enum is reset to UNKNOWN first and the byte stored last. Exceptions are only
                // logged, which can leave the enum at UNKNOWN with the old byte still stored.
                try
                {
                    _type0Instruction = Type0_Instruction.UNKNOWN;
                    if (Enum.IsDefined(typeof(Type0_Instruction), (int)value))
                        _type0Instruction = (Type0_Instruction)value;
                    _type0InstructionValue = value;
                }
                catch (System.Exception ex)
                {
                    _logger.ErrorException(ex.Message, ex);
                    System.Diagnostics.Debug.WriteLine(ex.Message);
                }
            }
        }

        public override byte[] BuildTelegram()
        {
            return CreateTelegram();
        }

        /// <summary>
        /// Before escaping, the layout is: serial low byte, serial high byte, 0x00, telegram
        /// number, instruction, then TelegramData; the checksum covers all of these. Example:
        /// serial 300, number 7, instruction 0x21 and payload AA give 2C 01 00 07 21 AA.
        /// </summary>
        protected virtual byte[] CreateTelegram()
        {
            // -- Telegram with CheckSum
            int serialNr = SerialNumber;
            // TelegramData is virtual, so subclasses such as HermesTelegram change the encoded
            // payload here.
            byte[] telegramDataArray = TelegramData;
            byte[] CheckTele = new byte[telegramDataArray.Length + 5];
            System.Buffer.BlockCopy(telegramDataArray, 0, CheckTele, 5, telegramDataArray.Length);
            CheckTele[0] = (byte)(serialNr & 0xFF);
            // The cast keeps only bits 8 to 15, so serial bits above 16 are not encoded.
            CheckTele[1] = (byte)(serialNr >> 8);
            CheckTele[2] = (byte)0x00;
            CheckTele[3] = _telegramNumber;
            CheckTele[4] = _type0InstructionValue;
            UInt16 checkSum = TelegramBase.CalculateSumCheckSum(CheckTele);

            // -- Telegram with DLE - Doubling
            byte[] TeleDLEDoubling = TelegramBase.MakeDLEDoubelling(CheckTele);
            // Holds 0x10 0x02 at the start, the escaped body, 0x10 0x03 after it, and two final
            // bytes not filled here. The whole packet and the checksum then go to SetCheckSum.
            byte[] Packet = new byte[TeleDLEDoubling.Length + 2 + 4];
            Packet[0] = 0x10;
            Packet[1] = 0x02;
            Packet[TeleDLEDoubling.Length + 2] = 0x10;
            Packet[TeleDLEDoubling.Length + 2 + 1] = 0x03;
            System.Buffer.BlockCopy(TeleDLEDoubling, 0, Packet, 2, TeleDLEDoubling.Length);
            TelegramBase.SetCheckSum(Packet, checkSum);

            return Packet;
        }

        public byte TelegramNumber
        {
            get
            {
                return _telegramNumber;
            }
            set
            {
                _telegramNumber = value;
            }
        }

        /// <summary>
        /// This payload is used for encoding, logging and ToString; the base returns the command
        /// list's raw bytes.
        /// </summary>
        public virtual byte[] TelegramData
        {
            get
            {
                return Data.RawData;
            }
        }

        #region static CreateTeleOutOfReceivedData
        /// <summary>
        /// Expects the serial number at offsets 2 (low) and 3 (high), the telegram number at 5 and
        /// the instruction at 6. The payload runs from offset 7 and excludes the last two bytes,
        /// and offset 4 is not read. Example: a 12-byte frame gives a 3-byte payload from offsets 7
        /// to 9. Fewer than 9 bytes make the array length negative and throw.
        /// </summary>
        internal static ITelegramType0 CreateTeleOutOfReceivedData(byte[] data)
        {
            ITelegramType0 hps = ProtocolFactory.CreateTelegramType0((data[3] << 8) + data[2], data[6]);
            hps.TelegramNumber = data[5];
            hps.Type0InstructionAsValue = data[6];
            byte[] dataOfTele = new byte[data.Length - 9];
            System.Buffer.BlockCopy(data, 7, dataOfTele, 0, data.Length - 9);
            hps.Data.Add(ProtocolFactory.CreateCommand(dataOfTele));
            return hps;
        }
        #endregion

        public override string ToString()
        {
            try
            {
                StringBuilder record = new StringBuilder();

                record.Append("SerialNumber: " + SerialNumber.ToString() + " ");
                record.Append("TelegramType: " + 0 + " ");
                record.Append("TelegramNumber: " + TelegramNumber.ToString("X") + " ");
                record.Append("TelegramInstruction: " + Type0InstructionAsValue.ToString("X") + " ");

                record.Append("Data: ");

                // Configuration writes are masked instead of printed. With that instruction and an
                // empty payload, reading the first byte throws and the catch returns the exception
                // message.
                if (Type0InstructionAsValue == (byte)Type0_Instruction.CONFIG_GONFIGURATION_INSTR
                    && TelegramData[0] == (byte)ProgrammingInstruction.WriteConfigTelegram)
                {
                    record.Append("ENCRYPTED INFORMATION");
                }
                else
                {
                    foreach (byte data in TelegramData)
                    {
                        // Bytes are printed in hex without padding, so 0x0A appears as "A".
                        record.Append(data.ToString("X"));
                        record.Append(" ");
                    }
                }

                return record.ToString();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.Assert(false, "TelegramType0Impl.ToString: " + ex.Message);
                return ex.Message;
            }
        }

        /// <summary>
        /// Returns false for any teleType other than "0" and for any parse or lookup failure;
        /// fields set before a failure keep their new values. GetElementsByTagName searches all
        /// descendants, so it also finds elements nested inside instruction, where ToXmlNode places
        /// the command list.
        /// </summary>
        public override bool InitFromXmlNode(XmlElement node)
        {
            try
            {
                string teleType = node.GetAttribute("teleType");
                if (teleType == "0")
                {
                    SerialNumber = int.Parse(node.GetAttribute("serialNumber"));
                    string teleNr = node.GetAttribute("teleNr");
                    // teleNr is optional; when it is absent, the current telegram number is kept.
                    if (teleNr.Length > 0)
                        TelegramNumber = Byte.Parse(teleNr);
                    XmlNodeList teleElem = node.GetElementsByTagName("instruction");
                    XmlElement instructionElem = (XmlElement)teleElem[0];
                    Type0InstructionAsValue = Byte.Parse(instructionElem.GetAttribute("id"));
                    teleElem = node.GetElementsByTagName("cmdList");
                    Data.InitFromXmlNode((XmlElement)teleElem[0]);

                    return true;
                }
                else
                    return false;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.Assert(false, ".TelegramType0Impl.InitFromXmlNode: " + ex.Message);
                return false;
            }
        }

        public override XmlElement ToXmlNode(bool bEncodeBinToBase64)
        {
            // A new XmlDocument is created on every call, so callers must import the returned
            // element before appending it to their own document.
            XmlDocument doc = new XmlDocument();
            XmlElement teleElem = (XmlElement)doc.CreateElement("telegram");
            teleElem.SetAttribute("serialNumber", SerialNumber.ToString());
            teleElem.SetAttribute("teleType", "0");
            teleElem.SetAttribute("teleNr", TelegramNumber.ToString());

            XmlElement instrElem = (XmlElement)doc.CreateElement("instruction");
            instrElem.AppendChild(doc.ImportNode(Data.ToXmlNode(bEncodeBinToBase64), true));
            instrElem.SetAttribute("id", Type0InstructionAsValue.ToString());
            instrElem.SetAttribute("name", Instruction.ToString());

            teleElem.AppendChild(instrElem);
            return teleElem;
        }

        /// <summary>
        /// A payload of at most 238 bytes can be sent as is; larger ones must go through Split.
        /// </summary>
        public override bool IsValid
        {
            get { return Data.RawData.Length <= 238; }
        }

        /// <summary>
        /// Expands nested command lists depth-first while keeping order, adding the same command
        /// objects to a new list. Example: A, [B, [C]], D becomes A, B, C, D.
        /// </summary>
        public static ICommandList FlattenCommands(IList sourceData)
        {
            ICommandList result = ProtocolFactory.CreateCommandList();
            for (int i = 0; i < sourceData.Count; i++)
            {
                ICommand cmd = (ICommand)sourceData[i];
                if (cmd is ICommandList)
                {
                    ICommandList flatten = FlattenCommands((ICommandList)cmd);
                    for (int j = 0; j < flatten.Count; j++)
                    {
                        ICommand tmp = flatten[j];
                        result.Add(tmp);
                    }
                }
                else
                    result.Add(cmd);
            }
            return result;
        }

        /// <summary>
        /// Packs greedily: commands go into the current telegram until the next one would push its
        /// payload over maxLength, then a new telegram starts. Example with 238: commands of 100,
        /// 100 and 50 bytes give one part with 200 bytes and one with 50. Each part receives only
        /// the serial number and instruction, not the telegram number.
        /// </summary>
        protected IList<ITelegram> Split(int maxLength)
        {
            List<ITelegram> result = new List<ITelegram>(16);

            if (IsValid)
                throw new InvalidOperationException("Split must not be called if the telegram is already valid");

            if (Data.Count == 0)
                return result;

            ITelegramType0 current = CreateTelegramForSplit(SerialNumber, Instruction);

            ICommandList nonListCommands = FlattenCommands(Data);
            for (int i = 0; i < nonListCommands.Count; i++)
            {
                ICommand cmd = nonListCommands[i];

                // A single command larger than the limit fits in no part, so the whole split
                // yields null and the parts built so far are discarded.
                if (cmd.RawDataLength > maxLength)
                    return null;

                if (current.Data.RawData.Length + cmd.RawDataLength > maxLength)
                {
                    result.Add(current);
                    current = CreateTelegramForSplit(SerialNumber, Instruction);
                }

                current.Data.Add(cmd);
            }

            // The last part is added even when no command reached it, which happens when Data
            // holds only empty nested lists.
            result.Add(current);

            return result;
        }

        public override IList<ITelegram> Split()
        {
            return Split(238);
        }

        /// <summary>
        /// Virtual factory for split parts; HermesTelegram overrides it so its parts keep that
        /// type.
        /// </summary>
        protected virtual ITelegramType0 CreateTelegramForSplit(int serialNumber, Type0_Instruction instruction)
        {
            return ProtocolFactory.CreateTelegramType0(serialNumber, instruction);
        }
    }
}
