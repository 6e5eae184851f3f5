using System;
using System.Collections.Generic;
using GALVONIA.WelraNor.Hermes.Commands;
using GALVONIA.Hermes.Basic;
using GALVONIA.WelraNor.Utils;
using GALVONIA.WelraNor.ProtocolLayer;

namespace GALVONIA.WelraNor.Hermes.Bluetooth
{
    /// <summary>
    /// Queues belt-printer commands and packs them into Bluetooth command blocks for one target ID;
    /// a macro run is queued as a separate block between them.
    /// </summary>
    class BeltPrinterCommands : ICommandBlockSource, IBeltPrinterCommands
    {
        #region private members

        /// <summary>
        /// Printer commands are packed together up to this many bytes; the two prefix bytes added
        /// on finalizing bring the command to 232 bytes, the block data limit.
        /// </summary>
        private const int MAX_PRINTER_COMMANDS_LENGTH = 230;
        private const int MAX_NUMBER_TABS = 10;
        private int _targetId;
        /// <summary>
        /// Implement the commands. Add paginating.
        /// </summary>
        private class OmBtCommands
        {
            /// <summary>
            /// Whether the job is closed for further commands
            /// </summary>
            private bool _closed;
            /// <summary>
            /// List of commands
            /// </summary>
            private ICommandList _commandList = ProtocolFactory.CreateCommandList();

            /// <summary>
            /// Combines the commands
            /// </summary>
            private List<byte> _currentCommand = new List<byte>();
            /// <summary>
            /// C'Tor
            /// </summary>
            public OmBtCommands()
            {

            }

            /// <summary>
            /// Finalize the current command
            /// </summary>
            internal void FinalizeCurrentCommand()
            {
                if (_currentCommand.Count > 0)
                {
                    // The command is prefixed with its length and then with type byte 1, giving
                    // [1, length, payload...]. For example, a 3-byte paper feed becomes 1, 3, 27,
                    // lo, hi.
                    _currentCommand.Insert(0, (byte)_currentCommand.Count);
                    // belt printer command
                    _currentCommand.Insert(0, 1);

                    _commandList.Add(ProtocolFactory.CreateCommand(_currentCommand));
                    _currentCommand = new List<byte>();
                }
            }

            /// <summary>
            /// returns true, if commandlist is empty
            /// </summary>
            internal bool Empty
            {
                get
                {
                    return _commandList.Count == 0 && _currentCommand.Count == 0;
                }
            }

            #region internal members
            internal void AddPrinterCommand(List<byte> printerCommand)
            {
                // A command never spans two packets, so a single one must fit the limit by itself.
                System.Diagnostics.Debug.Assert(printerCommand.Count < MAX_PRINTER_COMMANDS_LENGTH);
                if (printerCommand.Count > MAX_PRINTER_COMMANDS_LENGTH)
                    throw new ArgumentException("Printer command exceeds " + MAX_PRINTER_COMMANDS_LENGTH + " bytes");
                if (_closed) throw new InvalidOperationException("Job already closed");
                // If the new command would overflow the current packet, that packet is finished
                // first and the command starts a new one.
                if (_currentCommand.Count + printerCommand.Count > MAX_PRINTER_COMMANDS_LENGTH)
                    FinalizeCurrentCommand();
                this._currentCommand.AddRange(printerCommand);
            }

            internal void Clear()
            {
                _commandList.Clear();
            }

            internal ICommandList CommandList
            {
                get
                {
                    // Reading the list finalizes any partly filled packet, so pending bytes are
                    // included.
                    if (this._currentCommand.Count > 0)
                        this.FinalizeCurrentCommand();
                    return _commandList;
                }
            }

            /// <summary>
            /// Does close the builder for adding further commands.
            /// </summary>
            internal void Close()
            {
                _closed = true;
            }
            #endregion
        }

        private OmBtCommands _ombtCommands = new OmBtCommands();

        #endregion

        #region internal members
        internal void ClearBuffer()
        {
            _ombtCommands.AddPrinterCommand(BeltprinterCommandBuilder.ClearBuffer());
        }

        #region IBeltPrinterCommands members
        public void MarkerFeed(byte distance)
        {
            _ombtCommands.AddPrinterCommand(BeltprinterCommandBuilder.MarkerFeed(distance));
        }

        public void PaperFeed(short distance)
        {
            _ombtCommands.AddPrinterCommand(BeltprinterCommandBuilder.PaperFeed(distance));
        }

        public void PrintModeSetup(PrintMode mode, byte distance)
        {
            _ombtCommands.AddPrinterCommand(BeltprinterCommandBuilder.PrintModeSetup(mode, distance));
        }

        public void PrintOutJob()
        {
            _ombtCommands.AddPrinterCommand(BeltprinterCommandBuilder.PrintOutJob());
        }

        public void PrintStoredImage(short xPos, short yPos, int imageNo)
        {
            _ombtCommands.AddPrinterCommand(BeltprinterCommandBuilder.PrintStoredImage(xPos, yPos, imageNo));
        }

        public void PrintText(string text)
        {
            _ombtCommands.AddPrinterCommand(BeltprinterCommandBuilder.PrintText(text));
        }

        public void SelectFont(short xPos, short yPos, BeltPrinterFontSize width, BeltPrinterFontSize height, BeltPrinterFontType fontType, BeltPrinterFontRotation rotation, byte spacing)
        {
            _ombtCommands.AddPrinterCommand(BeltprinterCommandBuilder.SelectFont(xPos, yPos, width, height, fontType, rotation, spacing));
        }

        public void SetTabs(byte[] tabs)
        {
            _ombtCommands.AddPrinterCommand(BeltprinterCommandBuilder.SetTabs(tabs));
        }

        public void RunMacro(int id)
        {
            // Pending printer commands are turned into blocks before the macro block, so the order
            // of the calls is kept.
            _ombtCommands.FinalizeCurrentCommand();
            this.CreatePrinterCommandBlocks();
            var tmp = new List<byte>();
            // run macro
            tmp.Add(6);
            // The macro ID is sent as two bytes, low byte first; IDs above 0xFFFF are cut to their
            // low 16 bits.
            CommandBlock.AddShort((ushort)id, tmp);
            ICommandList cmdlist = ProtocolFactory.CreateCommandList();
            cmdlist.Add(ProtocolFactory.CreateCommand(tmp));
            _commandBlocks.Add(new CommandBlock(HermesService.MACROS, 0,cmdlist));
        }

        #endregion

        private List<ICommandBlock> _commandBlocks = new List<ICommandBlock>();

        #endregion

        /// <summary>
        /// C'Tor
        /// </summary>
        /// <param name="targetId"></param>
        internal BeltPrinterCommands(int targetId)
        {
            _targetId = targetId;
        }

        internal void Close()
        {
            this._ombtCommands.Close();
        }

        internal void CreatePrinterCommandBlocks()
        {
            // Each packet gets its own command block addressed to the target ID.
            foreach (ICommand command in this._ombtCommands.CommandList)
            {
                ICommandList list = new CommandListImpl();
                list.Add(command);
                this._commandBlocks.Add(new CommandBlock(HermesService.BLUETOOTH, _targetId, list));
            }
            // The queued packets are cleared once they have been turned into blocks, so a later
            // call does not add them again.
            this._ombtCommands.CommandList.Clear();
        }

        #region ICommandBlockSource Members

        public IList<ICommandBlock> CommandBlocks
        {
            get 
            {
                // Reading this flushes all queued printer commands into blocks first; each read
                // returns the same growing list.
                this._ombtCommands.FinalizeCurrentCommand();
                CreatePrinterCommandBlocks();
                return this._commandBlocks;
            }
        }

        #endregion
    }
}

//command builder class
namespace GALVONIA.WelraNor.Hermes.Bluetooth
{
    #region BeltprinterCommandBuilder
    /// <summary>
    /// Each method builds one raw printer command: an opcode byte followed by its arguments.
    /// </summary>
    class BeltprinterCommandBuilder
    {
        private const int MAX_NUMBER_TABS = 10;
        /// <summary>
        /// Creates the command toclear the buffer in the printer.
        /// </summary>
        /// <returns>The clear buffer command.</returns>
        internal static List<byte> ClearBuffer()
        {
            return new List<byte> { 1 };
        }

        /// <summary>
        /// Creates a command to let the printer do a feed the amount of marker given.
        /// </summary>
        /// <param name="distance">The amount of marks to do a feed.</param>
        /// <returns>The feed job command.</returns>
        internal static List<byte> MarkerFeed(byte distance)
        {
            return new List<byte> { 22, distance };
        }

        /// <summary>
        /// Creates a command to let the printer do a feed the amount of dots given.
        /// </summary>
        /// <param name="distance">The amount of dots to do a feed.</param>
        /// <returns>The feed job command.</returns>
        internal static List<byte> PaperFeed(short distance)
        {
            var list = new List<byte>();
            list.Add(27);
            list.AddRange(FromToBytes.Int16ToBytes(distance));
            return list;
        }

        /// <summary>
        /// Creates a command to configure the printmode.
        /// </summary>
        /// <param name="mode">The printmode.</param>
        /// <param name="distance">Some more detail depended on the printmode.</param>
        /// <returns>The setup printmode command.</returns>
        internal static List<byte> PrintModeSetup(PrintMode mode, byte distance)
        {
            return new List<byte> { 9, (byte)mode, distance };
        }

        /// <summary>
        /// Creates a command that will finalize a printjob.
        /// </summary>
        /// <returns>the print out job command.</returns>
        internal static List<byte> PrintOutJob()
        {
            return new List<byte> { 2 };
        }

        /// <summary>
        /// Creates a command to print a stored image at the given position.
        /// </summary>
        /// <param name="xPos">The x position.</param>
        /// <param name="yPos">The y position.</param>
        /// <param name="imageNo">The number of the image.</param>
        /// <returns>The print image command.</returns>
        internal static List<byte> PrintStoredImage(short xPos, short yPos, int imageNo)
        {
            var list = new List<byte>();
            list.Add(25);
            list.AddRange(FromToBytes.Int16ToBytes(xPos));
            list.AddRange(FromToBytes.Int16ToBytes(yPos));
            // The image number is written with two bytes only.
            list.AddRange(FromToBytes.Int32To2Bytes(imageNo));

            return list;
        }

        /// <summary>
        /// Creates a command to print a text.
        /// </summary>
        /// <param name="text">The text to print.</param>
        /// <returns>The print text command.</returns>
        internal static List<byte> PrintText(string text)
        {
            var list = new List<byte>();

            list.Add(3);
            list.AddRange(FromToBytes.StringToBytes(text));

            return list;
        }

        /// <summary>
        /// Creates a command to select a font and position to print a text.
        /// </summary>
        /// <param name="xPos">The xposition.</param>
        /// <param name="yPos">The yposition.</param>
        /// <param name="width">The width of the text.</param>
        /// <param name="height">The height of the text.</param>
        /// <param name="fontType">The type of font.</param>
        /// <param name="rotation">The rotation of the text.</param>
        /// <param name="spacing">The spacing of the chars.</param>
        /// <returns>The select font command.</returns>
        internal static List<byte> SelectFont(short xPos, short yPos, BeltPrinterFontSize width, BeltPrinterFontSize height, BeltPrinterFontType fontType, BeltPrinterFontRotation rotation, byte spacing)
        {
            var list = new List<byte>();
            list.Add(5);
            list.AddRange(FromToBytes.Int16ToBytes(xPos));
            list.AddRange(FromToBytes.Int16ToBytes(yPos));
            list.Add((byte)width);
            list.Add((byte)height);
            list.Add((byte)fontType);
            list.Add((byte)rotation);
            list.Add(spacing);

            return list;
        }

        /// <summary>
        /// Creates a command to set the prints tabs.
        /// </summary>
        /// <param name="tabs">The printing tabs.</param>
        /// <returns>The set tabs command.</returns>
        internal static List<byte> SetTabs(byte[] tabs)
        {
            // More than ten tabs are rejected before any bytes are built.
            if (tabs.Length > MAX_NUMBER_TABS)
                throw new ArgumentException("Cannot send more than " + MAX_NUMBER_TABS + " tabs to printer!");

            var list = new List<byte>();
            list.Add(131);
            list.Add((byte)tabs.Length);
            list.AddRange(tabs);
            
            return list;
        }
    }
}
#endregion
