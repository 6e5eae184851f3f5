/*
 * Encodes and decodes Hermes command blocks and the commands inside them. A serialized block has
 * one service byte, then one length byte covering the ID and the data, then the two-byte
 * little-endian target ID, then the command data. BuildCmdBlocks walks a buffer of such blocks
 * placed back to back, and RawData both produces and parses the same layout. CommandBlock also
 * provides static helpers that write and read little-endian integers, ARGB colors and UTF-8 text
 * with a one-byte length prefix; HermesCommand subclasses use them to lay out their payload.
 * HermesCommand stores one type byte followed by a byte list, compares commands by their raw
 * bytes, and writes itself to XML as Base64 or hex.
 */
using System;
using System.Collections.Generic;
using System.Text;
using GALVONIA.WelraNor.Hermes.Commands;
using System.Diagnostics;
using System.Xml;
using GALVONIA.WelraNor.Hermes.Forms;
using GALVONIA.WelraNor.Hermes.Bluetooth;
using GALVONIA.WelraNor.Utils;
using GALVONIA.WelraNor.Utils.Hermes;
using GALVONIA.WelraNor.Serialization;
using System.Reflection;
using System.Drawing;
using GALVONIA.WelraNor.ProtocolLayer;
using GALVONIA.WelraNor.Hermes;

namespace GALVONIA.WelraNor.Hermes.Commands
{
    /// <summary>
    /// Holds a service number (0–255), a target ID (0–65535) and a command list. Setting either
    /// number to a new value marks the block as modified.
    /// </summary>
    class CommandBlock : ICommandBlock
    {
        #region Properties
        /// <summary>
        /// Limit on the command data after the ID. Adding the four header bytes, a block stays
        /// within 236 bytes, and its length byte (ID plus data) stays at most 234.
        /// </summary>
        public const int MAX_DATA_LENGTH = 232;
        int _serviceID = 0;
        int _id;

        internal ICommandList _cmdList = ProtocolFactory.CreateCommandList();
        bool _isModified = false;
        #endregion

        /// <summary>
        /// Example: the bytes [5, 3, 1, 0, 9] at index 0 give one block with service 5, ID 1 and
        /// command data [9], and position moves to 5. Blocks come back in the order they appear in
        /// the buffer.
        /// </summary>
        public static System.Collections.Generic.IEnumerable<ICommandBlock> BuildCmdBlocks(byte[] cmdBlockRawData, int index)
        {
            var commandBlocks = new Queue<ICommandBlock>();
            var position = index;
            while (position < cmdBlockRawData.Length)
            {
                // The service byte is at position and the length byte at position+1. The view
                // covers the length-byte span that follows, which is the ID plus the data.
                CommandBlock block = new CommandBlock(cmdBlockRawData[position], new DataPackageView(cmdBlockRawData, position + 2, cmdBlockRawData[position + 1]));
                position += cmdBlockRawData[position + 1] + 2;
                commandBlocks.Enqueue(block);
            }
            return commandBlocks;
        }

        /// <summary>
        /// C'Tor
        /// </summary>
        public CommandBlock()
        {
        }

        /// <summary>
        /// C'Tor
        /// </summary>
        public CommandBlock(RawCommandBlock data)
        {
            // The whole payload of the raw block becomes a single command.
            this.Commands.Add(ProtocolFactory.CreateCommand(data.Data));
            ID = data.Address;
            ServiceByVal = data.ServiceId;
        }

        public CommandBlock(int serviceID, DataPackageView serviceData)
        {
            this.ServiceByVal = serviceID;
            ParseServiceData(serviceData);
        }

        public CommandBlock(int serviceID, int targetID, ICommandList commands)
        {
            // The int overload checks the service number's range through the ServiceByVal setter.
            if (commands.RawDataLength > MAX_DATA_LENGTH)
                throw new ArgumentOutOfRangeException("data.Length", "The maximum length of command block data is " + MAX_DATA_LENGTH + " bytes.");
            this.ServiceByVal = serviceID;
            this.ID = targetID;
            this._cmdList.Add(commands);
        }
        /// <summary>
        /// The Service setter stores the numeric value, so this overload passes through the same
        /// 0–255 check.
        /// </summary>
        public CommandBlock(HermesService serviceID, int targetID, ICommandList commands)
        {
            if (commands.RawDataLength > MAX_DATA_LENGTH)
                throw new ArgumentOutOfRangeException("data.Length", "The maximum length of command block data is " + MAX_DATA_LENGTH + " bytes.");
            this.Service = serviceID;
            this.ID = targetID;
            this._cmdList.Add(commands);
        }
        #region ICommandBlock Members
        public bool IsModified
        {
            get
            {
                // A block counts as modified if its own header changed or its command list reports
                // a change. Setting the flag also sets it on the list, so assigning false clears
                // both.
                return _isModified || this.Commands.IsModified;
            }
            set
            {
                _isModified = value;
                this.Commands.IsModified = value;
            }
        }
        #endregion


        void ParseServiceData(DataPackageView serviceData)
        {
            // The ID is stored low byte first: the view bytes [0x34, 0x12] give 0x1234. Writing
            // _id directly skips the ID setter, so parsing does not touch IsModified.
            _id = serviceData[0] + (serviceData[1] << 8);
            if (serviceData.Count > MAX_DATA_LENGTH + 2)
                throw new ArgumentOutOfRangeException("data.Length", "The maximum length of command block data is " + MAX_DATA_LENGTH + " bytes.");
            // Everything after the two ID bytes becomes one command, which is added to Commands.
            this.Commands.Add(ProtocolFactory.CreateCommand(serviceData.GetSubView(2, serviceData.Count - 2)));
        }

        #region ICommandBlock Members
        public HermesService Service
        {
            get
            {
                // A value not defined in HermesService reads as UNKNOWN, while ServiceByVal still
                // returns the raw number.
                if (System.Enum.IsDefined(typeof(HermesService), ServiceByVal))
                    return (HermesService)ServiceByVal;
                else
                    return HermesService.UNKNOWN;
            }
            set
            {
                ServiceByVal = (int)value;
            }
        }
        /// <summary>
        /// The assigned service as a byte value.
        /// </summary>
        public int ServiceByVal
        {
            get
            {
                return _serviceID;
            }
            set
            {
                // The range is 0–255 because the service is written as one byte. Assigning the
                // same value leaves IsModified unchanged.
                if (value > 0xFF | value < 0) throw new ArgumentOutOfRangeException("ICommandBlock.ServiceByVal");
                if (value != _serviceID)
                {
                    _serviceID = value;
                    _isModified = true;
                }
            }
        }

        /// <summary>
        /// The assigned ID.
        /// </summary>
        public int ID
        {
            get
            {
                return _id;
            }
            set
            {
                // The range is 0–65535 because the ID is written as two bytes.
                if (value > 0xFFFF | value < 0) throw new ArgumentOutOfRangeException("ICommandBlock.ID");
                if (value != _id)
                {
                    _id = value;
                    _isModified = true;
                }
            }
        }

        public ICommandList Commands
        {
            get
            {
                return this._cmdList;
            }
        }

        /// <summary>
        /// Returns only the assigned command data.
        /// </summary>
        public DataPackageView CommandData
        {
            get
            {
                // Skips the four header bytes. Each call builds the full RawData array again.
                return new DataPackageView(RawData, 4, RawDataLength - 4); 
            }
        }
        #endregion

        #region ISerialization Members

        /// <summary>
        /// Returns the complete data of this command block, only valid in the moment.
        ///     Set raises an exception if the given byte[] don't use the correct length 
        ///     for the data or the format of the command block.
        ///  the first byte is the service type, the second the length.
        /// </summary>
        public byte[] RawData
        {
            get
            {
                // Example: service 7 with ID 0x0102 and three data bytes gives [7, 5, 0x02, 0x01,
                // d0, d1, d2].
                int length = Commands.RawDataLength;
                byte[] data = new byte[length + 4];
                data[0] = (byte)_serviceID;
                data[1] = (byte)(length + 2); // 2 bytes for the ID
                data[2] = (byte)(this.ID & 0xFF);
                data[3] = (byte)((this.ID & 0xFF00) >> 8);

                Buffer.BlockCopy(this.Commands.RawData, 0, data, 4, length);
                return data;
            }
            set
            {
                // The length byte must equal the array length minus two, so the buffer must hold
                // exactly one block. The service byte is stored without going through
                // ServiceByVal.
                int length = value[1];
                if (length != value.Length - 2)
                    throw new Exception("The specified byte[] for setting CommandBlock.RawData does not have the correct " +
                        "format for a command block. (lengthbyte wrong)");
                _serviceID = value[0];
                this.ParseServiceData(new DataPackageView(value, 2, length));
            }
        }

        /// <summary>
        /// returns the length the serialized command block will have in bytes
        /// </summary>
        public int RawDataLength
        {
            // The four header bytes are the service, the length and the two ID bytes.
            get { return 4 + Commands.RawDataLength; }
        }

        public bool InitFromXmlNode(XmlElement node)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public XmlElement ToXmlNode(bool bEncodeBinToBase64)
        {
            throw new Exception("The method or operation is not implemented.");

        }
        #endregion

        public static void AddPath(List<byte> data, string path)
        {
            // A path is written the same way as text: one length byte, then its UTF-8 bytes.
            AddText(data, path);
        }

        /// <summary>
        /// Copies the UTF-8 bytes of a text into the given byte array, starting at startPos.
        /// </summary>
        /// <param name="data">the target byte array</param>
        /// <param name="text">the text</param>
        /// <param name="startPos">the starting position for the text</param>
        public static void SetText(byte[] data, string text, int startPos)
        {
            // Writes no length prefix, so the reader must already know the length. The target
            // array must have room from startPos onward. The assert only runs in debug builds.
            byte[] t_Data = Encoding.UTF8.GetBytes(text);
            System.Diagnostics.Debug.Assert(t_Data.Length < 256);
            t_Data.CopyTo(data, startPos);
        }

        /// <summary>
        /// Adds a length prefixed text to the given byte list. Throws if the text is longer than 200 bytes.
        /// </summary>
        /// <param name="data">the target byte array</param>
        /// <param name="text">the text</param>
        public static void AddText(List<byte> data, string text)
        {
            // The limit applies to encoded UTF-8 bytes, not characters: 100 two-byte characters
            // already reach 200. For example, "abc" adds [3, 'a', 'b', 'c'].
            byte[] t_Data = Encoding.UTF8.GetBytes(text);
            if (t_Data.Length >= 201)
                throw new ArgumentOutOfRangeException("Text is too long for command! The maximum length is 200 chars.");

            data.Add((byte)t_Data.Length);
            data.AddRange(t_Data);
        }

        public static void AddBool(bool value, IList<byte> data)
        {
            data.Add((byte)(value ? 1 : 0));
        }

        public static void AddShort(ushort value, IList<byte> data)
        {
            // Writes little-endian: 0x1234 adds 0x34 and then 0x12.
            byte first;
            byte second;
            AddShort(value, out first, out second);
            data.Add(first);
            data.Add(second);
        }

        public static void AddInt16(Int16 value, IList<byte> data)
        {
            // The cast keeps the bit pattern, so -2 is written as 0xFE, 0xFF.
            AddShort((ushort)value, data);
        }

        public static void SetShort(ushort value, IList<byte> target, int startIndex)
        {
            byte low = 0, high = 0;
            AddShort(value, out low, out high);
            // Overwrites two entries that must already exist at startIndex and startIndex+1;
            // nothing is appended.
            target[startIndex] = low;
            target[startIndex + 1] = high;
        }

        public static void AddShort(ushort value, out byte lowByte, out byte highByte)
        {
            lowByte = (byte)(value & 0xFF);
            highByte = (byte)((value & 0xFF00) >> 8);
        }

        public static void AddUInt32(uint value, IList<byte> data)
        {
            // Writes four bytes little-endian, lowest byte first.
            data.Add((byte)(value & 0xFF));
            data.Add((byte)((value & 0xFF00) >> 8));
            data.Add((byte)((value & 0xFF0000) >> 16));
            data.Add((byte)((value & 0xFF000000) >> 24));
        }

        public static void AddInt32(int value, IList<byte> data)
        {
            AddUInt32((uint)value, data);
        }

        public static void AddColor(Color value, IList<byte> data)
        {
            // ToArgb places alpha in the top byte, so alpha is the last of the four bytes written.
            AddUInt32((uint)value.ToArgb(), data);
        }

        public static Color GetColor(IList<byte> data, ref int startPos)
        {
            return Color.FromArgb(GetInt32(data, ref startPos));
        }

        internal static int GetInt32(IList<byte> data, int startPos)
        {
            // This overload works on a copy of the position, so the caller's index stays as it
            // was. The ref overload advances startPos by 4.
            int t_TempStartPos = startPos;
            return GetInt32(data, ref t_TempStartPos);
        }

        internal static int GetInt32(IList<byte> data, ref int startPos)
        {
            // C# evaluates operands left to right, so the post-increments read the four bytes in
            // order, lowest first.
            return (data[startPos++] + (data[startPos++] << 8) + (data[startPos++] << 16) + (data[startPos++] << 24));
        }

        public static ushort GetUShort(IList<byte> data, int startPos)
        {
            int t_TempStartPos = startPos;
            return GetUShort(data, ref t_TempStartPos);
        }

        public static ushort GetUShort(IList<byte> data, ref int startPos)
        {
            // Example: [0x34, 0x12] gives 0x1234, and startPos advances by 2.
            return ((ushort)(data[startPos++] + (ushort)(data[startPos++] << 8)));
        }

        public static uint GetUInt(IList<byte> data, ref int startPos)
        {
            return (uint)(data[startPos++] + ((uint)data[startPos++] << 8) + ((uint)data[startPos++] << 16) + ((uint)data[startPos++] << 24));
        }

        public static uint GetUInt(IList<byte> data, int startPos)
        {
            int tempStartPos = startPos;
            return GetUInt(data, ref tempStartPos);
        }

        public static short GetShort(IList<byte> data, ref int startPos)
        {
            // The casts to short make values of 0x8000 and above negative: [0xFF, 0xFF] reads as
            // -1.
            return ((short)(data[startPos++] + (short)(data[startPos++] << 8)));
        }

        /// <summary>
        /// Gets a length prefixed text.
        /// </summary>
        /// <param name="data"></param>
        /// <param name="startPos"></param>
        /// <returns></returns>
        public static string GetText(IList<byte> data, int startPos, out int endPos)
        {
            // Reads the format that AddText writes, and endPos points just past the text. Example:
            // [3, 'a', 'b', 'c'] at position 0 gives "abc" and endPos 4.
            int length = data[startPos++];

            if (length + startPos > data.Count)
                throw new Exception("The string in the data package is defined longer as there is available data.");

            endPos = startPos + length;

            // Convert the utf-8 encoded string
            if (data is byte[])
                return Encoding.UTF8.GetString((byte[])data, startPos, length);
            byte[] output = new byte[data.Count];
            data.CopyTo(output, 0);
            return Encoding.UTF8.GetString(output, startPos, length);
        }

    }

    #region Commandpakages
    /// <summary>
    /// A command part of a telegram, represents one action to do.
    /// </summary>
    class HermesCommand : ICommand
    {
        #region Properties
        /// <summary>
        /// Returns the command enum of this command.
        /// </summary>
        public HermesFrontendCommand CommandType
        {
            get
            {
                return (HermesFrontendCommand)_commandType;
            }
        }

        public byte CommandTypeByVal
        {
            get { return _commandType; }
        }

        /// <summary>
        /// Written as the first byte of RawData, followed by _commandData.
        /// </summary>
        byte _commandType;
        protected List<byte> CommandData
        {
            get { return _commandData; }
        }
        /// <summary>
        /// Holds the commanddata.
        /// </summary>
        List<byte> _commandData = new List<byte>();
        #endregion

        /// <summary>
        /// C'Tor
        /// </summary>
        /// <param name="commandType">The command type</param>
        protected HermesCommand(HermesFrontendCommand commandType)
        {
            _commandType = (byte)commandType;
        }

        /// <summary>
        /// Compares two commands regarding their value.
        /// </summary>
        /// <param name="obj">The command to compare to.</param>
        /// <returns>This function returns true, if the commands contain the same byte data.</returns>
        public override bool Equals(object obj)
        {
            try
            {
                // Equality compares the serialized bytes, including the type byte. Any exception
                // during the comparison yields false.
                if (obj == null || !(obj is ICommand || obj is ICommandList))
                    return false;
                ICommand rvalue = (ICommand)obj;
                if (this.RawDataLength == rvalue.RawDataLength)
                {
                    bool isSame = true;
                    byte[] lvd = this.RawData;
                    byte[] rvd = rvalue.RawData;
                    for (int i = 0; i < lvd.Length; i++)
                    {
                        if (lvd[i] != rvd[i])
                        {
                            isSame = false;
                            break;
                        }
                    }
                    return isSame;
                }
                else
                    return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Gets the hashcode of the command object.
        /// </summary>
        /// <returns>the hashcode of the command.</returns>
        public override int GetHashCode()
        {
            // Computed from _commandData only, so the type byte does not contribute. Commands that
            // are equal under Equals have equal data and therefore the same hash.
            int hash = 0;
            int p = 0;
            for (; p + 4 < _commandData.Count;)
            {
                hash = _commandData[p++];
                hash ^= _commandData[p++] << 8;
                hash ^= _commandData[p++] << 16;
                hash ^= _commandData[p++] << 24;
            }

            int rest = _commandData.Count % 4;
            for (p = 0; p < rest; p++)
            {
                hash ^= _commandData[(_commandData.Count - rest) + p] << (8 * p);
            }
            return hash;
        }

        #region ISerialization Members

        public byte[] RawData
        {
            get
            {
                byte[] cmdData = new byte[RawDataLength];

                // first character is the command
                cmdData[0] = this._commandType;

                _commandData.CopyTo(cmdData, 1);
                return cmdData;
            }
            set
            {
                // An empty array is ignored and leaves the command unchanged. Otherwise the first
                // byte becomes the type and the remaining bytes replace the data.
                if (value.Length > 0)
                {
                    _commandType = value[0];
                    _commandData.Clear();
                    for (int i = 1; i < value.Length; i++)
                    {
                        _commandData.Add(value[i]);
                    }
                }
            }
        }

        public int RawDataLength
        {
            get { return (1 + _commandData.Count); }
        }

        public virtual bool InitFromXmlNode(XmlElement node)
        {
            try
            {
                // Reads the text as Base64, the form ToXmlNode writes when bEncodeBinToBase64 is
                // true. A decode error is logged and the method returns false.
                RawData = Convert.FromBase64String(node.InnerText);
                return true;
            }
            catch (Exception e)
            {
                _logger.Fatal("HermesCommand.InitFromXmlNode node=" + node.InnerXml + " Exception=" + e.ToString());
                Debug.Assert(false, "HermesCommand.InitFromXmlNode: " + e.Message);
                return false;
            }
        }

        public virtual XmlElement ToXmlNode(bool bEncodeBinToBase64)
        {
            XmlDocument doc = new XmlDocument();
            // The XmlDocument only serves to create the element, which is returned without being
            // added to it.
            XmlElement node = doc.CreateElement("cmd");
            if (bEncodeBinToBase64) node.InnerText = Convert.ToBase64String(this.RawData, 0, this.RawDataLength);
            else
            { // Encode as hex
                // The hex form writes two uppercase digits per byte with no separator, so [0x0A,
                // 0xFF] becomes "0AFF".
                StringBuilder strRes = new StringBuilder(this.RawDataLength * 3);
                foreach (byte b in this.RawData)
                {
                    strRes.Append(b.ToString("X2"));
                }
                node.InnerText = strRes.ToString();
            }
            return node;
        }

        #endregion

        /// <summary>
        /// Logger that InitFromXmlNode uses to record decode failures.
        /// </summary>
        private static NLog.Logger _logger = NLog.LogManager.GetLogger("GALVONIA.WelraNor.Hermes.Commands.HermesCommand");
    }

    class CreateWidgetCommand : HermesCommand, ICreateWidgetCommand
    {
        public CreateWidgetCommand(Widget widgetToCreate)
            : base(HermesFrontendCommand.CREATE_WIDGET)
        {
            // Reserves bytes 0–1 for the ID, byte 2 for the widget type and byte 3 for the name's
            // length prefix, so the setters below can write into them.
            this.CommandData.AddRange(new byte[4]);

            this.ID = widgetToCreate.ID;
            this.Name = widgetToCreate.Name;
            // The widget type comes from the WidgetTypeAttribute on the widget's runtime class. A
            // widget without that attribute throws.
            WidgetTypeAttribute attr = WidgetTypeAttribute.GetAttribute(widgetToCreate.GetType());

            if (attr == null)
                throw new Exception("You can only create widgets with an assigned WidgetTypeAttribute.");
            this.Type = attr.WidgetType;
            _widget = widgetToCreate;
            // Links the widget back to this command, and Widget returns the same object.
            widgetToCreate.CreateCmd = this;
        }

        protected CreateWidgetCommand(HermesFrontendCommand command)
            : base(command)
        {
            // Reserves the same four bytes but leaves the ID, type and name for the subclass to
            // set.
            this.CommandData.AddRange(new byte[4]);
        }

        #region ICreateWidgetCommand Members
        public int ID
        {
            get
            {
                // Read as little-endian unsigned, so the ID is 0–65535. The setter keeps only the
                // low 16 bits of the value.
                return CommandBlock.GetUShort(CommandData, 0);
            }
            set
            {
                CommandBlock.SetShort((ushort)value, CommandData, 0);

            }
        }

        public byte TypeByVal
        {
            get
            {
                return CommandData[2];
            }
            set
            {
                CommandData[2] = value;
            }
        }

        public WidgetType Type
        {
            get
            {
                return (WidgetType)TypeByVal;
            }
            set
            {
                TypeByVal = (byte)value;
            }
        }

        public string Name
        {
            get
            {
                int end;
                // The name starts at byte 3 as UTF-8 text with a length prefix.
                return CommandBlock.GetText(CommandData, 3, out end);

            }
            set
            {
                // Removes the old name and anything after it before appending the new one, so the
                // name always stays the last field.
                CommandData.RemoveRange(3, CommandData.Count - 3);
                CommandBlock.AddText(CommandData, value);
            }
        }
        protected Widget _widget = null;
        #endregion
        #region ICreateWidgetCommand Members

        public Widget Widget
        {
            get { return _widget; }
        }
        #endregion
    }
    #endregion
}
