/*
 * Classic command set in which every method returns an ICommand for one terminal operation: text
 * output, string input, keyboard, touch areas, macros, windows, power and the card reader. File,
 * list and drawing commands live on settable sub-objects, while SendSequence and CommandList come
 * from ICommands.
 */
using System.Text;
using GALVONIA.WelraNor.OMCmdSequences.Classic.Files;
using GALVONIA.WelraNor.OMCmdSequences.Classic.List;
using GALVONIA.WelraNor.OMCmdSequences.Classic.Drawing;
using GALVONIA.WelraNor.Utils;

namespace GALVONIA.WelraNor.OMCmdSequences.Classic
{
    internal interface IDonCommands : ICommands
    {
        ICommand PrintText(string text);
        /// <summary>
        /// Overloads that take an Encoding let the caller choose how text becomes bytes; the
        /// overloads without one use the implementation's default.
        /// </summary>
        ICommand PrintText(string text, Encoding encoding);
        ICommand ClearScreen();
        /// <summary>
        /// Full form with position and width; the shorter overloads leave out the position, or both
        /// the position and the width.
        /// </summary>
        ICommand GetString(int xPos, bool xTextOriented, int yPos, bool yTextOriented, int textWidth);
        ICommand GetString();
        ICommand GetString(int textWidth);
        ICommand GetStringMode();
        ICommand TransparentKeyMode();
        ICommand InitKeyboard(byte[] keyCodes);
        ICommand CursorOn(bool enableCursor);
        /// <summary>
        /// The mode selects clearing (0x00), editing (0x40) or overwriting (0x80) the text shown at
        /// the given position.
        /// </summary>
        ICommand EditString(int xPos,
                            bool xTextOriented,
                            int yPos,
                            bool yTextOriented,
                            EditStringMode mode,
                            string text);
        ICommand EditString(int xPos,
                            bool xTextOriented,
                            int yPos,
                            bool yTextOriented,
                            EditStringMode mode,
                            string text,
                            Encoding encoding);
        ICommand FlushKeyboardBuffer();
        ICommand GetKeybordBuffer();
        ICommand InitKeyboard(byte[] keyCodes, KeyboardLayer keyboardLayer);
        ICommand Invers(bool set);
        ICommand Locate(int xPos, int yPos, Orientation mode);
        ICommand Lock(bool unlockWithClearKey);
        ICommand RepeatSequence(string textToRepeat, int count);
        ICommand RepeatSequence(string textToRepeat, int count, Encoding encoding);
        ICommand Scroll(bool scrollUp, int lines, Orientation mode);
        ICommand SelectFont(int fontNumber);
        ICommand SetTextProperties(bool enableAutoScroll,
                                   bool enableXWrapAlign,
                                   bool enableYWrapAlign);
        ICommand MessageBox(string caption, string text);
        ICommand TouchButton(string text, byte keyCode, bool isEnterKey);
        ICommand TouchDisable();
        ICommand TouchEnable();
        ICommand TouchReset();
        /// <summary>
        /// The geometry arguments are bytes, so each coordinate and size is limited to the range
        /// 0–255.
        /// </summary>
        ICommand TouchRect(byte keyCode,
                           bool isEnterKey,
                           byte left,
                           byte top,
                           byte width,
                           byte height,
                           bool isMode_Ext);
        ICommand MacroNumber(byte number);
        ICommand RunMacro(byte number);
        ICommand AutoExecMacro(byte number);
        /// <summary>
        /// Binds a scan code either to a macro number or to an IOMList. supressKeyCode decides
        /// whether the key's own code is also delivered.
        /// </summary>
        ICommand KeyLink(int scanCode, bool supressKeyCode, byte macroNumber);
        ICommand KeyLink(int scanCode, bool supressKeyCode, IOMList list);
        ICommand SetWindow(int x, int y, int width, int height);
        ICommand PowerButton(bool fullPowerOff);
        ICommand SleepTimeout(int msTimeout);
        ICommand PowerOff(PowerOffMode mode);
        ICommand EnableCardReader(int timeout);
        /// <summary>
        /// The longer overload adds clear-key activation and an on/off flag for the reader.
        /// </summary>
        ICommand EnableCardReader(int timeout,
                                  bool clearKeyActivationEnabled,
                                  bool enableCardReader);
        ICommand EnablePowerOff();
        ICommand EuroCurrencySymbol();
        ICommand PartScroll(int start, int nLines, int move);
        ICommand ToggleLine(int line);
        ICommand FontProperty(byte forecolor,
                              byte backcolor,
                              byte overwrite_mode,
                              bool prop_mode,
                              byte font_type,
                              byte font_height,
                              byte font_width,
                              bool blinking,
                              bool wrapping,
                              bool use_downloaded_file,
                              bool auto_crlf);
        /// <summary>
        /// File, List and Drawing are settable, so assigning a new object replaces that whole group
        /// of commands.
        /// </summary>
        IFileCommands File
        {
            get;
            set;
        }
        IListCommands List
        {
            get;
            set;
        }
        IDrawingCommands20 Drawing
        {
            get;
            set;
        }
    }
}
