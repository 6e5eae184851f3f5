using System;
using System.Collections.Generic;
using GALVONIA.WelraNor.Hermes.Resources;
using GALVONIA.WelraNor.Hermes.Commands;

using GALVONIA.Utils;

namespace GALVONIA.WelraNor.Hermes.Forms
{
    /// <summary>
    /// Base for widgets that carry a text and a horizontal alignment. Both values live in change
    /// monitors, so each change can be turned into a frontend command.
    /// </summary>
    abstract internal class TextWidgetBase : Widget
    {
        internal const HorizontalAlignment DefaultTextAlignment = HorizontalAlignment.CENTER;

        public TextWidgetBase(IWidgetContainer parent)
            : base(parent)
        {
            // Text starts as an empty string. Alignment starts at whatever GetInitialTextAlign
            // returns, which lets a subclass choose its own start value. The call runs inside the
            // base constructor, so an override must not depend on fields of its own class being
            // set yet.
            _text = new ObjectChangeMonitor<String>(new ObjectChangeMonitor<String>.ModifiedDelegate(OnModifiedObject), String.Empty);
            _textAlignment = new ObjectChangeMonitor<HorizontalAlignment>(new ObjectChangeMonitor<HorizontalAlignment>.ModifiedDelegate(OnModifiedObject), GetInitialTextAlign());
        }

        internal TextWidgetBase(IWidgetContainer parent, int id, string name)
            : base(parent, id, name)
        {
            _text = new ObjectChangeMonitor<string>(new ObjectChangeMonitor<String>.ModifiedDelegate(OnModifiedObject), String.Empty);
            _textAlignment = new ObjectChangeMonitor<HorizontalAlignment>(new ObjectChangeMonitor<HorizontalAlignment>.ModifiedDelegate(OnModifiedObject), GetInitialTextAlign());
        }
        
        /// <summary>
        /// Override in subclasses whose starting alignment differs from centered.
        /// </summary>
        internal virtual HorizontalAlignment GetInitialTextAlign()
        {
            return DefaultTextAlignment;
        }

        private ObjectChangeMonitor<String> _text;
        /// <summary>
        /// The text of the element
        /// </summary>
        public virtual String Text
        {
            get
            {
                return _text.Value;
            }
            set
            {
                // C# compares strings by value here, so assigning equal text again queues no
                // command.
                if ( value != _text.Value )
                {
                    _text.Value = value;
                    // Passes the value now held by the monitor, so the queued command matches the
                    // stored text.
                    SetText(Text);
                }
            }
        }
        /// <summary>
        /// Sets the text of the textbox.
        /// </summary>
        /// <param name="text">new text string</param>
        private void SetText(String text)
        {
            AddSetCommand((CreateSetTextCommand(text)));
        }
        
        private void SetTextById(UInt16 idText)
        {
            AddSetCommand((CreateSetTextByIdCommand(idText)));
        }

        /// <summary>
        /// Becomes true only when a SET_ALIGNMENT command is read from a stream. Callers use it to
        /// tell a parsed alignment from the initial default.
        /// </summary>
        private bool alignmentSetDuringParsing = false;
        /// <summary>
        /// Gets a value indicating whether text alignment was set during parsing.
        /// </summary>
        /// <value>
        /// <c>true</c> if alignment was set during parsing; otherwise, <c>false</c>.
        /// </value>
        internal bool AlignmentSetDuringParsing
        {
            get
            {
                return alignmentSetDuringParsing;
            }
        }

        private ObjectChangeMonitor<HorizontalAlignment> _textAlignment;
        /// <summary>
        /// Text Alignment
        /// </summary>
        /// <returns>Returns the actual text alignment</returns>
        public HorizontalAlignment TextAlignment
        {
            get
            {
                return _textAlignment.Value;
            }
            set
            {
                // Assigning the current alignment again queues no command.
                if (value != _textAlignment.Value)
                {
                    _textAlignment.Value = value;
                    SetTextAlignment(TextAlignment);
                }
            }
        }
        /// <summary>
        /// Creates the command to set the text alignment
        /// </summary>
        /// <param name="textAlignment">Horizontal text alignment</param>
        private void SetTextAlignment(HorizontalAlignment textAlignment)
        {
            AddSetCommand(CreateSetTextAlignmentCommand(textAlignment));
        }

        private static NLog.Logger _logger = NLog.LogManager.GetLogger("GALVONIA.WelraNor.Hermes.Forms.WidgetWithText");

        /// <summary>
        /// Creates a command to set the text of the textbox.
        /// </summary>
        /// <param name="text">Text to be set</param>
        internal static IList<byte> CreateSetTextCommand(String text)
        {
            // Layout: the SET_TEXT command byte, followed by the text as written by
            // CommandBlock.AddText.
            List<byte> bytes = new List<byte>();
            bytes.Add((byte)HermesFrontendCommand.SET_TEXT);
            CommandBlock.AddText(bytes, text);
            return bytes;
        }
        /// <summary>
        /// Layout: the SET_TEXT_BY_ID byte, then the 16-bit text id written by AddShort.
        /// </summary>
        internal static IList<byte> CreateSetTextByIdCommand(UInt16 idText)
        {
            List<byte> bytes = new List<byte>();
            bytes.Add((byte)HermesFrontendCommand.SET_TEXT_BY_ID);
            CommandBlock.AddShort(idText, bytes);
            return bytes;
        }
        /// <summary>
        /// Creates a command to set the text alignment of the textbox.
        /// </summary>
        /// <param name="textAlignment">Alignment to be set</param>
        internal static IList<byte> CreateSetTextAlignmentCommand(HorizontalAlignment textAlignment)
        {
            // Always two bytes: the command code, then the alignment value cast to a byte.
            // Alignment values must therefore fit in 0..255.
            return new List<byte>() { (byte)HermesFrontendCommand.SET_ALIGNMENT, (byte)textAlignment };
        }

        #region Parsing
        /// <summary>
        /// Parse one byte from the commandBlock.
        /// </summary>
        /// <param name="data">command expressed as a list of bytes</param>
        /// <param name="startPos">start position in the ByteBlock</param>
        /// <param name="res"></param>
        /// <param name="endPos">Tells user the correct endpos.</param>
        internal override bool ParseCommand(IList<byte> data, int startPos, out int endPos, Resources.IResources res)
        {
            // The base class gets the first try. This class reads the opcode itself only if the
            // base did not recognise the command.
            bool parsed = base.ParseCommand(data, startPos, out endPos, res);
            if (!parsed)
            {
                // Restarts at the command byte, because the base call may have moved endPos.
                endPos = startPos;
                try
                {
                    // Reading the opcode moves endPos past it. Reading beyond the end of data
                    // throws, and that error is wrapped below.
                    switch ((HermesFrontendCommand)data[endPos++])
                    {
                        case HermesFrontendCommand.SET_TEXT:
                            // Going through the Text setter also queues a SET_TEXT command, so
                            // parsed text counts as a change like any other assignment. GetText
                            // sets endPos to the first byte after the text.
                            Text = CommandBlock.GetText(data, endPos, out endPos);
                            parsed = true;
                            break;
                        case HermesFrontendCommand.SET_ALIGNMENT:
                            // The byte is cast without a range check.
                            TextAlignment = (HorizontalAlignment)data[endPos++];
                            alignmentSetDuringParsing = true;
                            parsed = true;
                            break;
                        default:
                            // For an unknown opcode, endPos steps back to startPos so a subclass
                            // can try the same byte.
                            endPos--;
                            break;
                    }
                }
                catch (Exception ex)
                {
                    // Any failure while reading is rethrown with this widget attached. The inner
                    // exception is kept.
                    throw new ParseWidgetException(this, "The command cannot be parsed --> WidgetWidthText", ex);
                }
            }
            return parsed;
        }
        #endregion
    }
}
