/*
 * Translates high-level terminal operations into raw escape-byte sequences. Almost every public
 * method packs its arguments into a byte array that starts with ESC, then a command byte, then
 * parameters. The array is handed to the inherited SendSequence, and its return value becomes the
 * caller's ICommand. PrintText instead builds a PrintText object and reports it through
 * CommandBuilderBase.CommandCreated. Sub-builders for files, lists, IsoTxp, Legic, belt printer
 * and drawing are injected through properties and kept in private fields. Several interface views
 * share a single drawing field.
 */
using System;
using System.Collections.Generic;
using System.Text;
using GALVONIA.WelraNor.OMCmdSequences.Classic.Drawing;
using GALVONIA.WelraNor.OMCmdSequences.Classic.Files;
using GALVONIA.WelraNor.OMCmdSequences.Classic.Legic;
using GALVONIA.WelraNor.OMCmdSequences.Classic.List;
using GALVONIA.WelraNor.Utils;
using GALVONIA.WelraNor.OMCmdSequences.Classic.IsoTXP;
using System.Diagnostics;
using GALVONIA.WelraNor.OMCmdSequences.Classic.BeltPrinter;
using NLog;

namespace GALVONIA.WelraNor.OMCmdSequences.Classic
{
    /// <summary>
    /// Implements several device-specific command interfaces on one object. ILeoCommands,
    /// IMaxCommands and IOmtCommands each expose a Drawing property, so those are implemented
    /// explicitly over one shared field.
    /// </summary>
    internal class CommandBuilder : CommandBuilderBase, ILeoCommands, IMaxCommands, IDonCommands, IOmtCommands, ILeo2Commands, ICommands
    {
        /// <summary>
        /// ASCII escape, 0x1B. Nearly every sequence built below starts with it, so the device can
        /// tell commands from plain text.
        /// </summary>
        protected const byte ESC = 0x1B;
        /// <summary>
        /// The sub-builder fields are set only through their properties. The constructor leaves
        /// them null until someone assigns them.
        /// </summary>
        private IFileCommands _fileCommands;
        private IListCommands _listCommands;
        private IIsoTxpCommands _isoTxpCommands;
        private ILegicCommands _legicCommands;
        private IBeltPrinterCommands _beltPrinterCommands;
        private IDrawingCommands _drawingCommands;
        /// <summary>
        /// The named logger is shared by every method. Debug entries trace calls, Info entries
        /// record arguments, and ErrorException is used before each range-check throw.
        /// </summary>
        private Logger _logger = LogManager.GetLogger("GALVONIA.WelraNor.OMCmdSequences.CommandBuilder");
        
        #region Construktors
        /// <summary>
        /// Only this assembly or derived classes can create a builder. The new instance has no
        /// sub-builders attached.
        /// </summary>
        protected internal CommandBuilder()
        {
        }
        #endregion

        #region Interface implementation

        /// <summary>
        /// Unlike the escape-sequence methods, this wraps the text in a PrintText command object
        /// rather than a byte array. It passes the object to CommandCreated before returning it.
        /// </summary>
        public virtual ICommand PrintText(string text)
        {
            _logger.Debug("CommandBuilder.PrintText");
            _logger.Info("PrintText: {0}", text);
            ICommand command = new PrintText(text);
            CommandCreated(command);
            return command;
        }

        /// <summary>
        /// Same as the one-argument overload, but the caller chooses the encoding.
        /// encoding.ToString() is evaluated only when Info logging is enabled.
        /// </summary>
        public virtual ICommand PrintText(string text, Encoding encoding)
        {
            _logger.Debug("CommandBuilder.PrintText start");
            if (_logger.IsInfoEnabled) _logger.Info("PrintText: {0}, {1}", text, encoding.ToString());
            ICommand command = new PrintText(text, encoding);
            CommandCreated(command);
            _logger.Debug("CommandBuilder.PrintText end");
            return command;
        }

        /// <summary>
        /// Sends the macro number as a single raw byte, with no ESC prefix.
        /// </summary>
        public virtual ICommand MacroNumber(byte number)
        {
            _logger.Debug("CommandBuilder.MacroNumber start");
            _logger.Info("MacroNumber: {0}", number);
            _logger.Debug("CommandBuilder.MacroNumber calls SendSequence");
            return SendSequence(new byte[] { number });
        }

        /// <summary>
        /// 27 is the same value as ESC, so this is a two-byte escape sequence like the others.
        /// </summary>
        public virtual ICommand ClearScreen()
        {
            _logger.Debug("CommandBuilder.ClearScreen calls SendSequence");
            return SendSequence(new byte[] { 27, 67 });
        }

        /// <summary>
        /// Layout is ESC, 0x92, 0x04, caption bytes, 0, text bytes, 0, with both strings encoded
        /// using Encoding.Default.
        /// </summary>
        public virtual ICommand MessageBox(string caption, string text)
        {
            _logger.Debug("CommandBuilder.MessageBox start");
            _logger.Info("MessageBox: caption:{0} text:{1}", caption, text);
            
            // Three header bytes plus two zero terminators. For caption "Hi" and text "OK" that is
            // 2 + 2 + 5 = 9 bytes.
            byte[] messageBoxCommand = new byte[Encoding.Default.GetByteCount(caption) + Encoding.Default.GetByteCount(text) + 3 + 2];
            
            byte[] captionBytes = Encoding.Default.GetBytes(caption);
            byte[] textBytes = Encoding.Default.GetBytes(text);

            messageBoxCommand[0] = ESC;
            messageBoxCommand[1] = 0x92;
            messageBoxCommand[2] = 0x04;
            Buffer.BlockCopy(captionBytes, 0, messageBoxCommand, 3, captionBytes.Length);
            int position = 3 + captionBytes.Length;
            // The zero ends the caption, so the caption must not contain a zero byte itself.
            messageBoxCommand[position++] = 0;
            Buffer.BlockCopy(textBytes, 0, messageBoxCommand, position, textBytes.Length);
            // The last slot of the array terminates the text.
            messageBoxCommand[(position + textBytes.Length)] = 0;

            _logger.Debug("CommandBuilder.MessageBox calls SendSequence");
            return SendSequence(messageBoxCommand);
        }

        /// <summary>
        /// The public overload passes isEnterKey for both flags, so an enter-key button also gets
        /// the 0x40 bit.
        /// </summary>
        public virtual ICommand TouchButton(string text, byte keyCode, bool isEnterKey)
        {
            return TouchButton(text, keyCode, isEnterKey, isEnterKey);
        }

        /// <summary>
        /// Layout is ESC, 0x8E, 0x03, keyCode, flag byte, Encoding.Default text, then a zero
        /// terminator.
        /// </summary>
        protected virtual ICommand TouchButton(string text, byte keyCode, bool isEnterKey, bool isTouchDisable)
        {
            _logger.Debug("CommandBuilder.TouchButton start");
            _logger.Info("TouchButton: text:{0} keyCode:{1} isEnterKey:{2}", text, keyCode, isEnterKey);
            
            // Five fixed bytes, the text, and one terminator byte.
            byte[] touchButton = new byte[5 + Encoding.Default.GetByteCount(text) + 1];
            byte[] textBytes = Encoding.Default.GetBytes(text);
            
            touchButton[0] = ESC;
            touchButton[1] = 0x8E;
            touchButton[2] = 0x03;
            touchButton[3] = keyCode;
            // Flag bits are 0x08 for enter key and 0x40 for isTouchDisable. Enter and disable both
            // set gives 0x48.
            touchButton[4] = (byte)(isEnterKey ? 0x08 : 0x00);
            touchButton[4] |= (byte)(isTouchDisable ? 0x40 : 0x00);
            Buffer.BlockCopy(textBytes, 0, touchButton, 5, textBytes.Length);
            int position = 5 + textBytes.Length;
            touchButton[position++] = 0;

            _logger.Debug("CommandBuilder.TouchButton calls SendSequence");
            return SendSequence(touchButton);
        }

        /// <summary>
        /// As with TouchButton, isEnterKey also fills the isTouchDisable flag.
        /// </summary>
        public virtual ICommand TouchRect(byte keyCode, bool isEnterKey, byte left, byte top, byte width, byte height, bool isMode_Ext)
        {
            return TouchRect(keyCode, isEnterKey, isEnterKey, left, top, width, height, isMode_Ext);
        }

        /// <summary>
        /// Eight bytes: ESC, 0x81, keyCode, left, top, right, bottom, flags. The rectangle is sent
        /// as corners rather than as a size.
        /// </summary>
        protected virtual ICommand TouchRect(byte keyCode, bool isEnterKey, bool isTouchDisable, byte left, byte top, byte width, byte height, bool isMode_Ext)
        {
            _logger.Debug("CommandBuilder.TouchRect start");
            _logger.Info("TouchRect: keyCode:{0} isEnterKey:{1} isEnterKey:{1} x_coordinate:{2} y_coordinate:{3} width:{4} height:{5}  isMode_Ext:{6}", keyCode, isEnterKey, left, top, width, height, isMode_Ext);

            byte[] touchRect = new byte[8];
            
            touchRect[0] = ESC;
            touchRect[1] = 0x81;
            touchRect[2] = keyCode;
            touchRect[3] = left;
            touchRect[4] = top;
            // Right edge is left + width - 1, so left 10 and width 20 give 29. The byte cast wraps
            // sums above 255.
            touchRect[5] = (byte)(left + width - 1);
            // Bottom is top + height without the -1 used for the right edge, so top 5 and height
            // 10 give 15.
            touchRect[6] = (byte)(top + height);
            touchRect[7] = (byte)(isEnterKey ? 0x08 : 0x00);
            touchRect[7] |= (byte)(isTouchDisable ? 0x40 : 0x00);
            // The flag byte combines 0x08 (enter), 0x40 (touch disable) and 0x20 (extended mode).
            // All three set gives 0x68.
            touchRect[7] |= ((byte)(isMode_Ext ? 0x20 : 0x00));

            _logger.Debug("CommandBuilder.TouchRect calls SendSequence");
            return SendSequence(touchRect);
        }
        #endregion

        #region ICommands Members

        /// <summary>
        /// The sub-builder properties below are plain pass-throughs. There is no null check, and
        /// the getter returns whatever was last assigned.
        /// </summary>
        public virtual IFileCommands File
        {
            get { return _fileCommands; }
            set { _fileCommands = value; }
        }

        public virtual IIsoTxpCommands IsoTxp
        {
            get { return _isoTxpCommands; }
            set { _isoTxpCommands = value; }
        }

        public virtual ILegicCommands Legic
        {
            get { return _legicCommands; }
            set { _legicCommands = value; }
        }

        public virtual IBeltPrinterCommands BeltPrinter
        {
            get { return _beltPrinterCommands; }
            set { _beltPrinterCommands = value; }
        }

        public virtual IListCommands List
        {
            get { return _listCommands; }
            set { _listCommands = value; }
        }

        #endregion

        #region IDonCommands Members
        #endregion

        #region IMaxCommands Members

        /// <summary>
        /// The IMaxCommands view of the same _drawingCommands field that ILeoCommands.Drawing and
        /// IOmtCommands.Drawing use.
        /// </summary>
        public virtual IDrawingCommands20 Drawing
        {
            // If the stored object was set through the Leo or Omt view and does not implement
            // IDrawingCommands20, this getter returns null.
            get { return _drawingCommands as IDrawingCommands20; }
            set { _drawingCommands = value; }
        }

        #endregion

        #region ILeoCommands Members

        /// <summary>
        /// Explicit implementation, so this view is reached only through an ILeoCommands reference.
        /// Assigning here replaces the drawing builder for all three views.
        /// </summary>
        IDrawingCommands ILeoCommands.Drawing
        {
            get { return _drawingCommands; }
            set { _drawingCommands = value; }
        }

        #endregion

        #region IOmtCommands Members

        IDrawingCommands IOmtCommands.Drawing
        {
            get { return _drawingCommands; }
            set { _drawingCommands = value; }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Sends ESC, 0x55, x, y, width. Bit 0x80 in each coordinate marks it as text-oriented.
        /// </summary>
        public virtual ICommand GetString(int xPos, bool xTextOriented, int yPos, bool yTextOriented, int textWidth)
        {
            _logger.Debug("GetString start");
            _logger.Info("GetString: xPos:{0} xTextOriented:{1} yPos:{2} yTextOriented:{3} textWidth:{4}", xPos, xTextOriented, yPos, yTextOriented, textWidth);
            
            // Text-oriented sets bit 7; otherwise only the low seven bits are kept. Example: xPos
            // 10 becomes 0x8A when text-oriented and 0x0A when not.
            xPos = xTextOriented ? xPos | 0x80 : xPos & 0x7F;
            yPos = yTextOriented ? yPos | 0x80 : yPos & 0x7F;
            
            _logger.Debug("GetString calls SendSequence");
            return SendSequence(new byte[] { ESC, 0x55, (byte)xPos, (byte)yPos, (byte)textWidth });
        }

        /// <summary>
        /// Both parameterless-position overloads send 255 with the text-oriented flag, which ORs to
        /// 0xFF for x and y.
        /// </summary>
        public virtual ICommand GetString()
        {
            _logger.Debug("GetString calls GetString");
            return GetString(255, true, 255, true, 0);
        }

        public virtual ICommand GetString(int textWidth)
        {
            _logger.Debug("GetString calls GetString");
            return GetString(255, true, 255, true, textWidth);
        }

        public virtual ICommand GetStringMode()
        {
            _logger.Debug("GetStringMode calls SendSequence");
            return SendSequence(new byte[] { ESC, 0x53 });
        }

        public virtual ICommand TouchDisable()
        {
            _logger.Debug("TouchDisable calls SendSequence");
            return SendSequence(new byte[] { ESC, 0xF9 });
        }

        public virtual ICommand TouchEnable()
        {
            _logger.Debug("TouchEnable calls SendSequence");
            return SendSequence(new byte[] { ESC, 0x94 });
        }

        public virtual ICommand TouchReset()
        {
            _logger.Debug("TouchReset calls SendSequence");
            return SendSequence(new byte[] { ESC, 0x80 });
        }

        public virtual ICommand TransparentKeyMode()
        {
            _logger.Debug("TransparentKeyMode calls SendSequence");
            return SendSequence(new byte[] { ESC, 0x52 });
        }

        /// <summary>
        /// Three bytes: ESC, 0x6C, macro number. Compare MacroNumber, which sends the bare number.
        /// </summary>
        public virtual ICommand RunMacro(byte number)
        {
            _logger.Debug("RunMacro start");
            _logger.Info("RunMacro: number:{0}", number);
            byte[] command = new byte[3];

            command[0] = ESC;
            command[1] = 0x6C;
            command[2] = number;

            _logger.Debug("RunMacro calls SendSequence");
            return SendSequence(command);
        }

        /// <summary>
        /// Links a key scan code to a macro. The scan code is truncated to its low byte.
        /// </summary>
        public virtual ICommand KeyLink(int scanCode, bool supressKeyCode, byte macroNumber)
        {
            _logger.Debug("KeyLink start");
            _logger.Info("KeyLink: scanCode:{0} supressKeyCode:{1} macroNumber:{2}", scanCode, supressKeyCode, macroNumber);
            byte[] command = new byte[5];

            command[0] = ESC;
            command[1] = 0x8f;
            command[2] = (byte)scanCode;
            // Bit 0x02 marks a macro target and bit 0x01 suppresses the key code. Suppress true
            // gives 0x03.
            command[3] = (byte)(0x02 | (supressKeyCode ? 0x01 : 0x00));
            command[4] = macroNumber;

            _logger.Debug("KeyLink calls SendSequence");
            return SendSequence(command);
        }

        /// <summary>
        /// Links a key to a list file instead of a macro. Bit 0x04 marks the list target, so
        /// suppress true gives 0x05.
        /// </summary>
        public virtual ICommand KeyLink(int scanCode, bool supressKeyCode, IOMList list)
        {
            _logger.Debug("KeyLink start");
            _logger.Info("KeyLink: scanCode:{0} supressKeyCode:{1} list:{2}", scanCode, supressKeyCode, list);
            System.Diagnostics.Debug.Assert(list != null);
            // These asserts run only in debug builds. In release, a null list throws when FileName
            // is read.
            System.Diagnostics.Debug.Assert(list.FileName.Length == 4);
            byte[] command = new byte[8];
            
            command[0] = ESC;
            command[1] = 0x8f;
            command[2] = (byte)scanCode;
            command[3] = (byte)(0x04 | (supressKeyCode ? 0x01 : 0x00));
            // Exactly four ASCII bytes are copied. Longer names are cut to their first four
            // characters, and shorter ones make BlockCopy throw ArgumentException.
            Buffer.BlockCopy(Encoding.ASCII.GetBytes(list.FileName), 0, command, 4, 4);

            _logger.Debug("KeyLink calls SendSequence");
            return SendSequence(command);
        }

        /// <summary>
        /// 0x46 turns the cursor on and 0x47 turns it off.
        /// </summary>
        public virtual ICommand CursorOn(bool enableCursor)
        {
            _logger.Debug("CursorOn start");
            _logger.Info("CursorOn: enableCursor:{0}", enableCursor);
            
            byte[] command = new byte[2];

            command[0] = ESC;
            command[1] = enableCursor ? (byte)0x46 : (byte)0x47;

            _logger.Debug("CursorOn calls SendSequence");
            return SendSequence(command);
        }

        /// <summary>
        /// Delegates with Encoding.Default.
        /// </summary>
        public virtual ICommand EditString(int xPos, bool xTextOriented, int yPos, bool yTextOriented, EditStringMode mode, string text)
        {
            _logger.Debug("EditString calls EditString");
            return EditString(xPos, xTextOriented, yPos, yTextOriented, mode, text, Encoding.Default);
        }

        /// <summary>
        /// Layout is ESC, 0x75, x, y, length-and-mode byte, then the encoded text.
        /// </summary>
        public virtual ICommand EditString(int xPos, bool xTextOriented, int yPos, bool yTextOriented, EditStringMode mode, string text, Encoding encoding)
        {
            _logger.Debug("EditString start");
            _logger.Info("EditString: xPos:{0} xTextOriented:{1} yPos:{2} yTextOriented:{3} mode:{4} text:{5} encoding:{6}", xPos, xTextOriented, yPos, yTextOriented, mode, text, encoding);
                       
            byte[] textBytes = encoding.GetBytes(text);
            byte[] command = new byte[5 + textBytes.Length];

            command[0] = ESC; 
            command[1] = 0x75;
            // Unlike GetString, a non-text-oriented coordinate is not masked, so a value of 128 or
            // more keeps its high bit.
            command[2] = (byte)(xTextOriented ? xPos | 0x80 : xPos);
            command[3] = (byte)(yTextOriented ? yPos | 0x80 : yPos);
            // The text length and the mode value share one byte through OR. Lengths above 255 are
            // truncated by the cast.
            command[4] = (byte)(textBytes.Length | (byte)mode);
            
            Buffer.BlockCopy(textBytes, 0, command, 5, textBytes.Length);
            
            _logger.Debug("EditString calls SendSequence");
            return SendSequence(command);
        }

        public virtual ICommand FlushKeyboardBuffer()
        {
            _logger.Debug("FlushKeyboardBuffer calls SendSequence");
            return SendSequence(new byte[] { ESC, 0x54 });
        }

        public virtual ICommand GetKeybordBuffer()
        {
            _logger.Debug("GetKeybordBuffer calls SendSequence");
            return SendSequence(new byte[] { ESC, 0x5A });
        }

        /// <summary>
        /// Defaults to keyboard layer 1.
        /// </summary>
        public virtual ICommand InitKeyboard(byte[] keyCodes)
        {
            _logger.Debug("InitKeyboard calls InitKeyboard");
            return InitKeyboard(keyCodes, KeyboardLayer.Layer_1);
        }

        public virtual ICommand InitKeyboard(byte[] keyCodes, KeyboardLayer keyboardLayer)
        {
            _logger.Debug("InitKeyboard start");
            _logger.Info("InitKeyboard: keyCodes:{0} keyboardLayer:{1}", keyCodes, keyboardLayer);
            
            // Debug-only check. The count must fit in the single length byte at index 2.
            System.Diagnostics.Debug.Assert(keyCodes.Length < 233);

            byte[] command = new byte[keyCodes.Length + 3];
            command[0] = ESC;
            // Layer 1 uses command 0x51 and every other layer uses 0x71.
            command[1] = (keyboardLayer == KeyboardLayer.Layer_1) ? (byte)0x51 : (byte)0x71;
            command[2] = (byte)keyCodes.Length;
            Buffer.BlockCopy(keyCodes, 0, command, 3, keyCodes.Length);

            _logger.Debug("InitKeyboard calls SendSequence");
            return SendSequence(command);
        }

        public virtual ICommand Invers(bool set)
        {
            _logger.Debug("Invers start");
            _logger.Info("Invers: set:{0}", set);

            byte[] command = new byte[2];
            command[0] = ESC;
            command[1] = set ? (byte)0x48 : (byte)0x49;

            _logger.Debug("Invers calls SendSequence");
            return SendSequence(command);
        }

        /// <summary>
        /// Graphic mode chooses between a short and a long form depending on the coordinate size.
        /// Text mode allows only single-byte coordinates.
        /// </summary>
        public virtual ICommand Locate(int xPos, int yPos, Orientation mode)
        {
            _logger.Debug("Locate start");
            _logger.Info("Locate: xPos:{0} yPos:{1} mode:{2}", xPos, yPos, mode);
            
            byte[] cursorSetPosition = null;

            switch (mode)
            {
                case Orientation.Graphic:
                    // If either coordinate exceeds 255, both are sent as 16-bit values, low byte
                    // first, with command 0x62. xPos 300 is sent as 0x2C, 0x01.
                    if ((xPos > 255) || (yPos > 255))
                    {
                        cursorSetPosition = new byte[] { ESC, 0x62, (byte)xPos, (byte)((xPos & 0xFF00) >> 8), (byte)yPos, (byte)((yPos & 0xFF00) >> 8) };
                    }
                    else
                    {
                        // Both coordinates fit in a byte, so the four-byte 0x42 form is used.
                        cursorSetPosition = new byte[] { ESC, 0x42, (byte)xPos, (byte)yPos };
                    }
                    break;
                case Orientation.Text:
                    cursorSetPosition = new byte[] { ESC, 0x41, 0x00, 0x00 };

                    // The range is checked only after the array is built. Negative values are not
                    // caught here and wrap through the byte cast.
                    if (xPos > 255 || yPos > 255) throw new ArgumentOutOfRangeException("Locate: coordinates are out of range. Valid values 0-255");

                    cursorSetPosition[2] = (byte)xPos;
                    cursorSetPosition[3] = (byte)yPos;
                    break;
            }

            _logger.Debug("Locate calls SendSequence");
            return SendSequence(cursorSetPosition);
        }

        /// <summary>
        /// The third byte is 1 when the clear key may unlock and 0 otherwise.
        /// </summary>
        public virtual ICommand Lock(bool unlockWithClearKey)
        {
            _logger.Debug("Lock start");
            _logger.Info("Lock: unlockWithClearKey:{0}", unlockWithClearKey);
            byte[] command = new byte[3];

            command[0] = ESC;
            command[1] = 0x56;
            command[2] = unlockWithClearKey ? (byte)1 : (byte)0;

            _logger.Debug("Lock calls SendSequence");
            return SendSequence(command);
        }

        /// <summary>
        /// Delegates with Encoding.Default.
        /// </summary>
        public virtual ICommand RepeatSequence(string textToRepeat, int count)
        {
            _logger.Debug("RepeatSequence calls RepeatSequence");
            return RepeatSequence(textToRepeat, count, Encoding.Default);
        }

        /// <summary>
        /// Layout is ESC, 0x57, repeat count, byte length, text bytes. Count and length are
        /// truncated to one byte each.
        /// </summary>
        public virtual ICommand RepeatSequence(string textToRepeat, int count, Encoding encoding)
        {
            _logger.Debug("RepeatSequence start");
            _logger.Info("RepeatSequence: textToRepeat:{0} count:{1} encoding:{2}", textToRepeat, count, encoding);

            byte[] textBytes = encoding.GetBytes(textToRepeat);
            byte[] command = new byte[4 + textBytes.Length];

            command[0] = ESC;
            command[1] = 0x57;
            command[2] = (byte)count;
            command[3] = (byte)textBytes.Length;

            Buffer.BlockCopy(textBytes, 0, command, 4, textBytes.Length);
            
            _logger.Debug("RepeatSequence calls SendSequence");
            return SendSequence(command);
        }

        /// <summary>
        /// Graphic scrolling is one command carrying a line count. Text scrolling repeats a
        /// one-line command once per line.
        /// </summary>
        public virtual ICommand Scroll(bool scrollUp, int lines, Orientation mode)
        {
            _logger.Debug("Scroll start");
            _logger.Info("Scroll: scrollUp:{0} lines:{1} mode:{2}", scrollUp, lines, mode);
            byte scrollCommand;
            byte[] command;

            if (mode == Orientation.Graphic)
            {
                // 0x4E scrolls up and 0x4F scrolls down, by the given number of lines.
                scrollCommand = scrollUp ? (byte)0x4E : (byte)0x4F;

                command = new byte[3];
                command[0] = ESC;
                command[1] = scrollCommand;
                command[2] = (byte)lines;
            }
            else
            {
                scrollCommand = scrollUp ? (byte)0x44 : (byte)0x45;

                // Two bytes per line, so 3 lines give ESC 0x44 ESC 0x44 ESC 0x44 when scrolling
                // up. Zero lines give an empty array, and a negative count throws
                // OverflowException.
                command = new byte[2 * lines];
                for (int i = 0; i < command.Length;)
                {
                    command[i++] = ESC;
                    command[i++] = scrollCommand;
                }
            }

            _logger.Debug("Scroll calls SendSequence");
            return SendSequence(command);
        }

        /// <summary>
        /// Only fonts 0 and 1 are accepted. Any other number is logged and rejected with
        /// ArgumentOutOfRangeException.
        /// </summary>
        public virtual ICommand SelectFont(int fontNumber)
        {
            _logger.Debug("SelectFont start");
            _logger.Info("SelectFont: fontNumber:{0}", fontNumber);
            if (fontNumber == 1 || fontNumber == 0)
            {
                byte[] command = new byte[3];
                command[0] = ESC;
                command[1] = 0x4A;
                command[2] = (byte)fontNumber;

                _logger.Debug("SelectFont calls SendSequence");
                return SendSequence(command);
            }
            else
            {
                ArgumentOutOfRangeException ex = new ArgumentOutOfRangeException("SelectFont number is invalid: Valid values 0 or 1");
                _logger.ErrorException("SelectFont", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Delegates with both borders set to 0.
        /// </summary>
        public virtual ICommand SetTextProperties(bool enableAutoScroll, bool enableXWrapAlign, bool enableYWrapAlign)
        {
            _logger.Debug("SelectFont calls SetTextProperties");
            return SetTextProperties(enableAutoScroll, enableXWrapAlign, enableYWrapAlign, 0, 0);
        }

        /// <summary>
        /// Checks the range itself, then enables the reader with clear-key activation off.
        /// </summary>
        public virtual ICommand EnableCardReader(int timeout)
        {
            if (timeout >= 0 && timeout <= 60)
            {
                _logger.Debug("EnableCardReader calls EnableCardReader");
                return EnableCardReader(timeout, false, true);
            }
            ArgumentOutOfRangeException exception = new ArgumentOutOfRangeException("EnableCardReader timeout out of range. Valid  values 0 - 60");
            _logger.ErrorException("EnableCardReader", exception);
            throw exception;
        }

        /// <summary>
        /// Timeout, clear-key flag and enable flag are packed into the single parameter byte after
        /// ESC, 0x21.
        /// </summary>
        public virtual ICommand EnableCardReader(int timeout, bool clearKeyActivationEnabled, bool enableCardReader)
        {
            _logger.Debug("EnableCardReader start");
            _logger.Info("EnableCardReader: timeout:{0} clearKeyActivationEnabled:{1} enableCardReader:{2}", timeout, clearKeyActivationEnabled, enableCardReader);
            // The 0 to 60 limit keeps the timeout inside the low six bits, so it cannot collide
            // with the 0x40 and 0x80 flags.
            if (timeout >= 0 && timeout <= 60)
            {
                byte[] command = new byte[3];
                
                command[0] = ESC;
                command[1] = 0x21;

                // Example: timeout 30 with both flags gives 0x1E | 0x40 | 0x80 = 0xDE.
                if (clearKeyActivationEnabled) timeout = timeout | 0x40;
                if (enableCardReader) timeout = timeout | 0x80;
                command[2] = (byte)timeout;

                _logger.Debug("EnableCardReader calls SendSequence");
                return SendSequence(command);
            }
            ArgumentOutOfRangeException ex = new ArgumentOutOfRangeException("EnableCardReader timeout out of range. Valid  values 0 - 60");
            _logger.ErrorException("EnableCardReader", ex);
            throw ex;
        }

        /// <summary>
        /// Two-byte command ESC, 0x28 with no parameters.
        /// </summary>
        public virtual ICommand EnablePowerOff()
        {
            byte[] command = new byte[2];
            command[0] = ESC;
            command[1] = 0x28;

            _logger.Debug("EnablePowerOff calls SendSequence");
            return SendSequence(command);
        }

        /// <summary>
        /// Two-byte command ESC, 0x20 with no parameters.
        /// </summary>
        public virtual ICommand EuroCurrencySymbol()
        {
            byte[] command = new byte[2];
            command[0] = ESC;
            command[1] = 0x20;

            _logger.Debug("EuroCurrencySymbol calls SendSequence");
            return SendSequence(command);
        }

        /// <summary>
        /// start and nLines must be 0 to 7 and move must be -7 to 7. Anything else is logged and
        /// throws.
        /// </summary>
        public virtual ICommand PartScroll(int start, int nLines, int move)
        {
            _logger.Debug("PartScroll start");
            _logger.Info("PartScroll: start:{0} nLines:{1} move:{2}", start, nLines, move);
            if (start > 7 || start < 0 || nLines > 7 || nLines < 0 || move > 7 || move < -7)
            {
                ArgumentOutOfRangeException ex = new ArgumentOutOfRangeException("PartScroll parameters are out of range");
                _logger.ErrorException("PartScroll", ex);
                throw ex;
            }

            byte[] command = new byte[5];
            command[0] = ESC;
            command[1] = 0x22;
            command[2] = (byte)start;
            command[3] = (byte)nLines;
            // move is sent as a two's-complement signed byte, so -3 goes out as 0xFD.
            command[4] = (byte)(Convert.ToSByte(move));

            _logger.Debug("PartScroll calls SendSequence");
            return SendSequence(command);
        }

        public virtual ICommand ToggleLine(int line)
        {
            _logger.Debug("ToggleLine start");
            _logger.Info("ToggleLine: line:{0}", line);
            if (line < 8 && line >= 0)
            {
                byte[] command = new byte[3];

                command[0] = ESC;
                command[1] = 0x24;
                command[2] = (byte)line;

                _logger.Debug("ToggleLine calls SendSequence");
                return SendSequence(command);
            }
            ArgumentOutOfRangeException ex = new ArgumentOutOfRangeException("ToggleLine line out of valid range. Valid values: 0-7");
            _logger.ErrorException("ToggleLine", ex);
            throw ex;
        }

        /// <summary>
        /// Layout is ESC, 0x50, flag byte, x border, y border. The borders are truncated to one
        /// byte.
        /// </summary>
        public virtual ICommand SetTextProperties(bool enableAutoScroll, bool enableXWrapAlign, bool enableYWrapAlign, int xBorder, int yBorder)
        {
            _logger.Debug("SetTextProperties start");
            _logger.Info("SetTextProperties: enableAutoScroll:{0} enableXWrapAlign:{1} enableYWrapAlign:{2} xBorder:{3} yBorder:{4}", enableAutoScroll, enableXWrapAlign, enableYWrapAlign, xBorder, yBorder);
            byte[] command = new byte[5];
            command[0] = ESC;
            command[1] = 0x50;

            // Bits are 0x01 for auto-scroll, 0x02 for X wrap/align and 0x04 for Y wrap/align, so
            // all true gives 0x07. Because flags starts at 0, each false branch leaves its bit
            // clear.
            byte flags = 0x00;
            flags = enableAutoScroll ? (byte)(flags | 0x01) : (byte)(flags & 0xFE);
            flags = enableXWrapAlign ? (byte)(flags | 0x02) : (byte)(flags & 0xFD);
            flags = enableYWrapAlign ? (byte)(flags | 0x04) : (byte)(flags & 0xFB);

            command[2] = flags;

            command[3] = (byte)xBorder;
            command[4] = (byte)yBorder;

            _logger.Debug("SetTextProperties calls SendSequence");
            return SendSequence(command);
        }

        /// <summary>
        /// Three bytes: ESC, 0x72, time.
        /// </summary>
        public virtual ICommand Delay(byte time)
        {
            _logger.Debug("Delay start");
            _logger.Info("Delay: time:{0}", time);
            byte[] command = new byte[3];

            command[0] = ESC;
            command[1] = 0x72;
            command[2] = time;
            
            
            _logger.Debug("Delay calls SendSequence");
            return SendSequence(command);
        }

        /// <summary>
        /// Two-byte command ESC, 0x88 with no parameters.
        /// </summary>
        public virtual ICommand RamdiskFormat()
        {
            byte[] command = new byte[2];
            command[0] = ESC;
            command[1] = 0x88;

            _logger.Debug("RamdiskFormat calls SendSequence");
            return SendSequence(command);
        }

        /// <summary>
        /// Three bytes: ESC, 0x98, and the caller's type byte passed through unchanged.
        /// </summary>
        public virtual ICommand GetInfo(byte type)
        {
            byte[] command = new byte[3];
            command[0] = ESC;
            command[1] = 0x98;
            command[2] = type;

            _logger.Debug("GetInfo calls SendSequence");
            return SendSequence(command);
        }

        /// <summary>
        /// Each of the four values is truncated to one byte, so only 0 to 255 are sent as given.
        /// </summary>
        public virtual ICommand SetWindow(int x, int y, int width, int height)
        {
            byte[] command = new byte[6];
            command[0] = ESC;
            command[1] = 0x61;
            command[2] = (byte)x;
            command[3] = (byte)y;
            command[4] = (byte)width;
            command[5] = (byte)height;

            _logger.Debug("SetWindow calls SendSequence");
            return SendSequence(command);
        }

        /// <summary>
        /// The zoom value is truncated to one byte.
        /// </summary>
        public virtual ICommand SetTextZoom(int zoom)
        {
            byte[] command = new byte[3];
            command[0] = ESC;
            command[1] = 0x65;
            command[2] = (byte)zoom;

            _logger.Debug("SetTextZoom calls SendSequence");
            return SendSequence(command);
        }

        /// <summary>
        /// ESC 0xB4 is shared by AutoExecMacro, SleepTimeout and PowerButton. The byte after it
        /// selects the variant: 0 here, 1 for SleepTimeout, 2 for PowerButton.
        /// </summary>
        public virtual ICommand AutoExecMacro(byte number)
        {
            byte[] command = new byte[4];
            command[0] = ESC;
            command[1] = 0xB4;

            command[2] = (byte)0;
            command[3] = number;

            _logger.Debug("AutoExecMacro calls SendSequence");
            return SendSequence(command);
        }

        /// <summary>
        /// The last byte is 0 for a full power-off and 1 otherwise.
        /// </summary>
        public virtual ICommand PowerButton(bool fullPowerOff)
        {
            byte[] command = new byte[4];
            command[0] = ESC;
            command[1] = 0xB4;

            command[2] = (byte)2;
            command[3] = (byte)(fullPowerOff ? 0 : 1);

            _logger.Debug("PowerButton calls SendSequence");
            return SendSequence(command);
        }

        /// <summary>
        /// The enum's numeric value becomes the parameter byte.
        /// </summary>
        public virtual ICommand PowerOff(PowerOffMode mode)
        {
            byte[] command = new byte[3];
            command[0] = ESC;
            command[1] = 0xA6;
            command[2] = (byte)mode;
            
            _logger.Debug("PowerOff calls SendSequence");
            return SendSequence(command);
        }

        /// <summary>
        /// Converts milliseconds to 100 ms units and sends them as a 16-bit value, low byte first.
        /// </summary>
        public virtual ICommand SleepTimeout(int msTimeout)
        {
            // Positive values under 100 round up to 1, and the rest divide down, so 250 becomes 2.
            // Zero and negative values are left unchanged.
            if(msTimeout > 0)
            {
                if (msTimeout < 100)
                    msTimeout = 1;
                else
                    msTimeout = msTimeout / 100;
            }

            byte[] command = new byte[5];
            command[0] = ESC;
            command[1] = 0xB4;
            command[2] = 1;
            // Example: 30000 ms becomes 300, which is sent as 0x2C, 0x01. Results above 0xFFFF
            // lose their upper bits.
            command[3] = (byte)(msTimeout & 0x00FF);
            command[4] = (byte)((msTimeout & 0xFF00) >> 8);
            
            _logger.Debug("SleepTimeout calls SendSequence");
            return SendSequence(command);
        }

        /// <summary>
        /// Packs eleven font settings into three parameter bytes after ESC, 0x84. Each multi-value
        /// argument takes a two-bit field, and values above 3 spill into neighbouring fields.
        /// </summary>
        public virtual ICommand FontProperty(byte forecolor, byte backcolor, byte overwrite_mode,
            bool prop_mode, byte font_type, byte font_height, byte font_width,
            bool blinking, bool wrapping, bool use_downloaded_file, bool auto_crlf)
        {
            byte[] command = new byte[5];

            command[0] = ESC;
            command[1] = 0x84;
            // Bit layout from high to low: prop_mode at bit 6, overwrite_mode at bits 4-5,
            // backcolor at bits 2-3, forecolor at bits 0-1. Proportional, xor, backcolor 0 and
            // forecolor 1 give 0x40 | 0x10 | 0x01 = 0x51.
            command[2] = (byte)(((((((prop_mode ? 1 : 0) << 2) | overwrite_mode) << 2) | backcolor) << 2) | forecolor);
            // Bit layout: wrapping at bit 7, blinking at bit 6, font_width at bits 4-5,
            // font_height at bits 2-3, font_type at bits 0-1. Shift binds tighter than OR, so
            // font_type lands in the low bits.
            command[3] = (byte)((((((((wrapping ? 1 : 0) << 1) | (blinking ? 1 : 0)) << 2) | font_width) << 2) | font_height) << 2 | font_type);
            // Only bits 0x04 (auto CR/LF) and 0x02 (downloaded font file) are used in the last
            // byte.
            command[4] = (byte)((auto_crlf ? 4 : 0) | (use_downloaded_file ? 2 : 0));

            _logger.Debug("FontProperty calls SendSequence");
            return SendSequence(command);
        }

        #region Classes
        /// <summary>
        /// The enums below hold values 0 to 3, so each fits the two-bit fields FontProperty packs.
        /// FontProperty takes raw bytes, so callers must cast them.
        /// </summary>
        public enum ForeColor:byte
        {
            white = 0,
            black = 1,
            grey = 2,
            lightgrey = 3
        }

        public enum BackColor:byte
        {
            white = 0,
            black = 1,
            grey = 2,
            lightgrey = 3
        }

        /// <summary>
        /// Three of the four possible values of its two-bit field are named here.
        /// </summary>
        public enum OverwriteMode:byte
        {
            overwrite = 0,
            xor = 1,
            transparent = 2
        }

        /// <summary>
        /// Values for the font_type field in the low two bits of FontProperty's second parameter
        /// byte.
        /// </summary>
        public enum FontType:byte
        {
            _6x8_dots = 0,
            _8x14_dots = 1,
            _8x14_dots_symbols = 2,
            _6x8_dots_symbols = 3
        }

        /// <summary>
        /// The stored value is one less than the multiplier, so 0 means no scaling and 3 means four
        /// times.
        /// </summary>
        public enum FontHeightMultiplier:byte
        {
            NoMultiplication = 0,
            Multiplication_2 = 1,
            Multiplication_3 = 2,
            Multiplication_4 = 3
        }

        public enum FontWidthMultiplier:byte
        {
            NoMultiplication = 0,
            Multiplication_2 = 1,
            Multiplication_3 = 2,
            Multiplication_4 = 3
        }
        #endregion

        #endregion
    }
}
