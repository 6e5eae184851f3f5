/*
 * Textbox widget that keeps its text, input mode and maximum length in change monitors and queues
 * an outgoing set command whenever a property setter runs. ParseCommand feeds incoming frontend
 * commands through those same setters, so parsed changes are queued again as set commands. Text
 * typed on the device arrives through DecodeReceivedCommandBlock in one or more packages, which
 * are gathered in _buffer and decoded as UTF-8 only once the last package is in. That decoded text
 * is stored directly in the monitor and is not queued back as a command.
 */
using System;
using System.Collections.Generic;
using System.Text;
using GALVONIA.WelraNor.Hermes.Commands;
using GALVONIA.WelraNor.Hermes.Resources;
using GALVONIA.Utils;

namespace GALVONIA.WelraNor.Hermes.Forms
{
    /// <summary>
    /// Keyboard device. This class returns data whenever "enter" is pressed.
    /// </summary>
    [WidgetTypeAttribute(WidgetType.TEXTBOX)]
    internal class Textbox : TextWidgetBase
    {
        #region Members

        /// <summary>
        /// Bit flags in the second byte of an incoming text package; one package may carry both
        /// flags.
        /// </summary>
        private enum TextPackage : byte
        {
            FIRST = 0x01,			// First package to send
            LAST = 0x02,			// Last package to send
        }

        private ObjectChangeMonitor<string> _text;
        private ObjectChangeMonitor<TextboxMode> _mode;
        private ObjectChangeMonitor<int> _maxLength;

        #endregion

        #region Constructor

        /// <summary>
        /// Collects raw text bytes across packages until a package with the LAST flag arrives.
        /// </summary>
        private List<byte> _buffer = new List<byte>();

        /// <summary>
        /// Constructor: Initializes inner values
        /// </summary>
        /// <param name="parent"></param>
        public Textbox(IWidgetContainer parent)
            : base(parent)
        {
            // The text, mode and maximum length start as empty text, NORMAL mode and a maximum
            // length of 20.
            _mode = new ObjectChangeMonitor<TextboxMode>(TextboxMode.NORMAL);
            _maxLength = new ObjectChangeMonitor<int>(20);
            _text = new ObjectChangeMonitor<string>("");
        }

        internal Textbox(IWidgetContainer parent, int id, string name)
            : base(parent, id, name)
        {
            _mode = new ObjectChangeMonitor<TextboxMode>(TextboxMode.NORMAL);
            _maxLength = new ObjectChangeMonitor<int>(20);
            _text = new ObjectChangeMonitor<string>("");
        }

        internal override HorizontalAlignment GetInitialTextAlign()
        {
            return HorizontalAlignment.RIGHT;
        }

        /// <summary>
        /// Parses command from specified data buffer
        /// </summary>
        /// <param name="data">buffer, where command is stored</param>
        /// <param name="startPos">position in buffer, where command should start</param>
        /// <param name="endPos">position after command, if command could be found, otherwise unchanged</param>
        /// <param name="res">resources</param>
        /// <returns>true, if command could be found</returns>
        internal override bool ParseCommand(IList<byte> data, int startPos, out int endPos, IResources res)
        {
            bool bRes = base.ParseCommand(data, startPos, out endPos, res);
            if (!bRes)
            {
                // Base parsing did not claim the command, so parsing restarts at startPos with
                // this widget's own opcodes.
                endPos = startPos;
                try
                {
                    switch ((HermesFrontendCommand)data[endPos++])
                    {
                        case HermesFrontendCommand.APPEND_TEXT:
                            // Goes through the Text setter, so the queued command is a full
                            // SET_TEXT of the joined text, e.g. "ab" plus "c" queues SET_TEXT
                            // "abc".
                            Text = Text + CommandBlock.GetText(data, endPos, out endPos);
                            bRes = true;
                            break;
                        case HermesFrontendCommand.SET_TEXT:
                            Text = CommandBlock.GetText(data, endPos, out endPos);
                            bRes = true;
                            break;
                        case HermesFrontendCommand.CLEAR:
                            Text = "";
                            bRes = true;
                            break;
                        case HermesFrontendCommand.SET_MAXLENGTH:
                            // A value outside 0 to 255 makes the MaxLength setter throw, and the
                            // catch below wraps that in a ParseWidgetException.
                            MaxLength = CommandBlock.GetShort(data, ref endPos);
                            bRes = true;
                            break;
                        default:
                            // Unknown opcode: endPos moves back to startPos and bRes stays false.
                            endPos--;
                            break;
                    }
                }
                catch (Exception e)
                {
                    throw new ParseWidgetException(this, "The command cannot be parsed --> Textbox", e);
                }
            }
            return bRes;
        }
        #endregion

        #region Methods


        /// <summary>
        /// Small Text up to 255 Bytes
        /// </summary>
        public override string Text
        {
            get { return _text.Value; }
            set
            {
                // An empty string queues the shorter CLEAR command instead of SET_TEXT. A command
                // is queued on every assignment, even when the value is unchanged.
                if (value == string.Empty)
                    AddSetCommand(CreateClearCommand());
                else
                    AddSetCommand(CreateSetTextCommand(value));

                _text.Value = value;
            }
        }


        internal static IList<byte> CreateSetTextCommand(string text)
        {
            System.Collections.Generic.List<byte> retValue = new List<byte>();
            retValue.Add((byte)HermesFrontendCommand.SET_TEXT);
            CommandBlock.AddText(retValue, text);
            return retValue;
        }

        internal static IList<byte> CreateSetTextByIdCommand(ushort idText)
        {
            System.Collections.Generic.List<byte> retValue = new List<byte>();
            retValue.Add((byte)HermesFrontendCommand.SET_TEXT_BY_ID);
            CommandBlock.AddShort(idText, retValue);
            return retValue;
        }

        internal static IList<byte> CreateClearCommand()
        {
            return new System.Collections.Generic.List<byte> { (byte)HermesFrontendCommand.CLEAR };
        }

        internal static IList<byte> CreateAppendTextCommand(string text)
        {
            System.Collections.Generic.List<byte> retValue = new List<byte>();
            retValue.Add((byte)HermesFrontendCommand.APPEND_TEXT);
            CommandBlock.AddText(retValue, text);
            return retValue;
        }

        ///<summary>
        /// Define Mode of Textbox 
        /// </summary>
        public TextboxMode Mode
        {
            get { return _mode.Value; }

            set
            {
                // A command is queued only when the mode actually changes.
                if (_mode.Value != value)
                {
                    _mode.Value = value;
                    AddSetCommand(CreateSetModeCommand((byte)value));
                }
            }
        }

        internal static IList<byte> CreateSetModeCommand(byte mode)
        {
            return new System.Collections.Generic.List<byte> { (byte)HermesFrontendCommand.SET_MODE, mode };
        }

        /// <summary>
        /// Define maxmimum allowed text length
        /// </summary>
        public int MaxLength
        {
            get { return _maxLength.Value; }
            set
            {
                // The limit is checked before the change test, so an invalid value throws even if
                // it equals the current one.
                if (value > 255 || value < 0)
                    throw new ArgumentOutOfRangeException("MaxLength", "Min=0, max=0xFF");

                if (_maxLength.Value != value)
                {
                    // The value has already been checked to be 0 to 255, so the byte cast keeps it
                    // whole; it is then widened again and written with AddShort.
                    AddSetCommand(CreateSetMaxLengthCommand((byte)value));
                    _maxLength.Value = value;
                }
            }
        }

        internal static IList<byte> CreateSetMaxLengthCommand(ushort length)
        {
            System.Collections.Generic.List<byte> retValue = new List<byte>();
            retValue.Add((byte)HermesFrontendCommand.SET_MAXLENGTH);
            CommandBlock.AddShort(length, retValue);
            return retValue;
        }

        /// <summary>
        /// Set Focus on this textBox
        /// </summary>
        public void SetFocus()
        {
            // Nothing is stored locally; each call queues another SET_FOCUS command.
            AddSetCommand(CreateSetFocusCommand());
        }

        internal static IList<byte> CreateSetFocusCommand()
        {
            return new List<byte>() { (byte)HermesFrontendCommand.SET_FOCUS };
        }

        #endregion

        internal override bool DecodeReceivedCommandBlock(Commands.ICommandBlock data)
        {
            // A block addressed to another widget is not consumed; any block with this ID returns
            // true, even when its first byte is not handled.
            if (ID != data.ID)
                return false;

            DataPackageView viewCommandData = data.CommandData;
            byte navigator = viewCommandData[0];
            switch (navigator)
            {
                case 0x41:		// Append Text
                    {
                        // Package layout: byte 0 is the 0x41 opcode, byte 1 the FIRST/LAST flags,
                        // byte 2 the text length, and the text bytes start at offset 3.
                        byte packageInfo = viewCommandData[1];
                        byte textLength = viewCommandData[2];
                        // FIRST drops any leftover bytes from an earlier unfinished transfer. With
                        // flags 0x03 a single package clears the buffer, appends its bytes and
                        // decodes them at once; a package with flags 0 only appends.
                        if ((packageInfo & (byte)TextPackage.FIRST) > 0)
                        _buffer.Clear();
                        _buffer.AddRange(viewCommandData.GetSubView(3, textLength));
                        if ((packageInfo & (byte)TextPackage.LAST) > 0)
                        {
                            System.Text.UTF8Encoding enc = new UTF8Encoding();
                            // Writing to the monitor rather than to Text keeps the device's own
                            // input from being sent back to it as a SET_TEXT command.
                            _text.Value = enc.GetString(_buffer.ToArray(), 0, _buffer.Count);
                            _text.AcceptChanges();
                        }
                    }
                    break;
            }
            return true;
        }
    }
}
