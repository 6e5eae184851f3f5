/*
 * Drives one Galvonia device through the axOman control on _OD.FrmOM. It sends screen sections,
 * each introduced by a single letter right after opendevice; it fills on-device lists with article
 * groups, guests and operators; and InitOM brings the device up, using stored checksums to decide
 * whether LoadMarcostoGalvoniaDevice must resend every section. LoadWarengruppen turns the tables
 * LadeArtikelToOM stores on OMDaten into the 'WAGR' index and the per-group lists, so the parse
 * has to run first. Most device methods open the device, send, log exceptions through WriteLog and
 * close the device in a finally block. Static helpers cover byte-to-text conversion, checksum
 * files, a lock file held in statFStream, receipt printing and bitmap cropping.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;



namespace KassePelrivexGalvonia
{
    /// <summary> 
    /// Mit dieser ausgelagerten Klasse soll alles was an eine Galvonia gesendet wird realisiert werden. 
    /// </summary> 
    public class clsHelpFunc
    {

      #region "Variablen in den Funktionen"
		
		
		/// <summary>
		/// Every instance method reaches the device through _OD.FrmOM.axOman and addresses it by
		/// _OD.Serial. The constructor is the only place this field is set, so an instance stays
		/// bound to one device for its whole life.
		/// </summary>
		private GalvoniaDevice _OD;
		
        /// <summary>
        /// InitMenuCardMacro, the only reader of this field here, overwrites it with the
        /// workstation-specific name GalvoniaLayout&lt;WS&gt;.bly before opening it. The demo path
        /// in the initializer is therefore never the one read.
        /// </summary>
        private string MenuCardFilename = clsVariablen.GetPathOM + "GalvoniaLayoutDemo.bly";
		#endregion



        #region "Constructor"
        /// <summary>
        /// Der Konstruktor der Klasse clsHelpFunc
        /// </summary>
        public clsHelpFunc(GalvoniaDevice OD)
        {
			// The device is stored but not opened here; each method opens and closes it for its
			// own sends.
			_OD = OD;
        }
        #endregion

        #region Convert for OMAN, Konvertierungen

        #region public static string Conv(int isize)
        /// <summary>
        /// Konvertierung eines Integers in einen Ascii Wert. Achtung im Galvonia wird nur das OEM-850 Codeset unterstützt.
        /// </summary>
        /// <param name="isize">Integer Wert für die Ascii Konvertierung</param>
        /// <returns>Inhalt von isize als Zeichen</returns>
        public static string Conv(int isize)
        {
            // Each call maps one byte through code page 850 to a one-character string. Coordinate
            // strings for poly are built by joining four such calls:
            // Conv(0)+Conv(20)+Conv(160)+Conv(20) carries the bytes 0, 20, 160, 20.
            System.Text.Encoding fileEncoding = System.Text.Encoding.GetEncoding(850);			
			//variablen
			Byte[] Afield = new Byte[1];
			
			// The checked cast makes values outside 0–255 throw OverflowException instead of
			// wrapping, so Conv(256) fails rather than yielding byte 0. The callers' catch blocks
			// then log the error, and the rest of that section is not sent.
			Afield[0] = checked((Byte)isize);
			return fileEncoding.GetString(Afield);
		}
		#endregion

        #region public static string ConvToString(params byte[] data)
        /// <summary>
        /// Konvertierung von bytes to chr
        /// </summary>
        /// <param name="data">Parameterarray von Bytes</param>
        /// <returns>Daten in die Chr-Werte mit convert umgewandelt</returns>
        public static string ConvToString(params byte[] data)
        {
            // ASCII decoding turns bytes above 127 into '?'. That makes this helper suitable only
            // for 7-bit data such as the toolbar letters in InitMenuCardMacro; ConvToString2 is
            // used where higher bytes occur.
            return System.Text.Encoding.ASCII.GetString(data);
        }
        #endregion

        #region public static string ConvToString2(params byte[] data)
        /// <summary>
        /// Decodes through code page 1252, one character per byte, so values such as 248 and 249 in
        /// CreateBonierFenster keep a character of their own instead of becoming '?'. A single 0
        /// yields the terminating character that PrintBillToOMGuertel appends to its prompt texts.
        /// </summary>
        public static string ConvToString2(params byte[] data)
        {
            return System.Text.Encoding.GetEncoding(1252).GetString(data);
        }
        #endregion
        #endregion

		#region public void FormatGalvonia()
		/// <summary>
		/// Eventhandler für das formatieren des Galvonia Galvoniagerätes.
		/// </summary>
		public void FormatGalvonia()
		{
            // The device is opened and its RAM disk formatted. A failure goes to the log, and the
            // finally block closes the device either way, so InitOM continues with the loaders
            // even when formatting threw.
            try
            {
                //Galvonia formatieren
                _OD.FrmOM.axOman.opendevice(_OD.Serial, 44);                
                _OD.FrmOM.axOman.RamdiskFormat();
      			
            }
            catch (Exception e)
            {
                WriteLog.WriteLogFile("FormatGalvonia:" + e.Message);
            }
            finally
            {
                _OD.FrmOM.axOman.closedevice(_OD.Serial);
            }
		}
		#endregion
		#region public void CreateMaskAnmeldung()
		/// <summary>
		/// Diese Prozedur baut im Galvonia die Anmeldungsmaske zusammen und läd sie in den Galvonia.
		/// </summary>
        public void CreateMaskAnmeldung()
        {
            // Section '6' is introduced with printoem rather than omprint. It switches touch on,
            // hides the system line with SysMode(4) and uses the full 160×160 window before the
            // number prompt.
            try
            {
                _OD.FrmOM.axOman.opendevice(_OD.Serial, 44);
                _OD.FrmOM.axOman.printoem("6");
                _OD.FrmOM.axOman.TouchEnable();        //Touchscreen aktivieren
                _OD.FrmOM.axOman.SysMode(4);      // Systemzeile ausschalten
                _OD.FrmOM.axOman.DefWindow(2, 0, 0, 160, 160);        // Bildschirmausgabefenster einrichten
                _OD.FrmOM.axOman.CLS();
                _OD.FrmOM.axOman.TouchReset();
				_OD.FrmOM.axOman.getstringmode();
                // GetNumber with mode 80 and the prompt text is followed by getstring(255, 255,
                // 0), the same ending ShowNumPadMengeMacro uses for its number screens.
                _OD.FrmOM.axOman.GetNumber(80, "Nummer/Karte");
                _OD.FrmOM.axOman.getstring(255, 255, 0);
            }
            catch (Exception e)
            {
                WriteLog.OnLogFileEvent(new object(), new LogFileArgs(e, "clsCreateAnmeldung", e.Message, "clsHelpFunc"));
            }
            finally
            {
                _OD.FrmOM.axOman.closedevice(_OD.Serial);
            }
        }
		#endregion

		#region private void CreateAlphNumericKeyboard(...)
		/// <summary>
		/// Eine Makro das als Alphabet erscheint.
		/// </summary>
		/// <param name="WindowTitle">Titel für die Maske</param>
		/// <param name="ndigits">Anzahl der Ziffern</param>
		/// <param name="decimalpoint">Decimalpunkt</param>
		/// <param name="macronr">Nummer für ein Makro</param>
		/// <param name="okCode">OK Code für die Taste OK</param>
		/// <param name="abortCode">Code für die Taste Abbruch</param>
        private void CreateAlphNumericKeyboard(string WindowTitle, int ndigits, int decimalpoint, int macronr, int okCode, int abortCode)
        {
            // The keyboard is sent in three parts: 'E' holds window, title and separator; 'F'
            // holds the 26 letter keys; 'G' holds the digits, control keys and input field. Any
            // exception, including an OverflowException from Conv, is logged, and the finally
            // block closes the device.
            try
            {

                int newLineOffset;
                int width;
                int height;
                int keyboardHeight;
                int buttonHeight, h1, i, lm, ml, ms, italic, relativeSpacing, br;
                int offset, channel;

                width = 160;
                height = 160;
                buttonHeight = 14;
                h1 = 1;
                i = 0;
                lm = 0;
                ml = 0;
                ms = 0;
                italic = 1;
                relativeSpacing = 0;
                br = 0;
                // width / 8 is 20, so ndigits is capped at 20. With the 20 that
                // LoadMarcostoGalvoniaDevice passes it stays 20, and the input cursor later lands
                // at x = 160 - 20*8 + 3 = 3.
                if (!(ndigits < width / 8)) ndigits = (int)Math.Floor((double)width / 8);

                _OD.FrmOM.axOman.opendevice(_OD.Serial, 44);
                _OD.FrmOM.axOman.omprint("E");
                _OD.FrmOM.axOman.CLS();
                // (160 - width) / 2 centres the window. With width and height fixed at 160, both
                // offsets are 0.
                _OD.FrmOM.axOman.DefWindow(2, (160 - width) / 2, (160 - height) / 2, width, height);
                _OD.FrmOM.axOman.MsgWindow(0, WindowTitle);
                _OD.FrmOM.axOman.KeylinkMode(0);

                newLineOffset = 20;
                // Two horizontal strokes two pixels apart are drawn, at y = 20 and y = 22. Each
                // poly string is the four Conv bytes 0, y, width, y.
                _OD.FrmOM.axOman.poly(1, Conv(0) + Conv(newLineOffset) + Conv(width) + Conv(newLineOffset));
                _OD.FrmOM.axOman.poly(1, Conv(0) + Conv(newLineOffset + 2) + Conv(width) + Conv(newLineOffset + 2));

                _OD.FrmOM.axOman.TouchReset();
                newLineOffset = 24;

                offset = 2;

                _OD.FrmOM.axOman.graphiclocate(0, newLineOffset);
                // The attribute variables sum to 1 and 1, so this call is FontProp(1, 1, 4). The
                // later call beside the input field passes 0 as its last argument instead.
                _OD.FrmOM.axOman.FontProp(h1 + i + lm + ml, ms + italic + relativeSpacing + br, 4);

                // The device is closed and reopened before every new part letter. Each section
                // letter in this class is sent immediately after an opendevice.
                _OD.FrmOM.axOman.closedevice(_OD.Serial);
                _OD.FrmOM.axOman.opendevice(_OD.Serial, 44);
                _OD.FrmOM.axOman.omprint("F");

                //*********************************************************************

                int ka = 0, b = 0;

                // ka counts keys in the current row and b counts completed rows. Every sixth key
                // moves the cursor to x = 0, y = 24 + b*16. After the 26 letters, b is 4 and ka is
                // 2, so the digit loop continues the fifth row instead of starting a new one.
                for (int j = 1; j <= 26; j++)
                {

                    // channel is the character code of the letter, from 'A' = 65 to 'Z' = 90. It
                    // serves both as the key code and, through Conv, as the label.
                    channel = Convert.ToInt32('A') - 1 + j;
                    _OD.FrmOM.axOman.TouchButton(3, channel, 0, 0, "", Conv(channel));

                    ka++;
                    if (ka >= 6)
                    {
                        ka = 0;
                        b++;
                        _OD.FrmOM.axOman.graphiclocate(0, newLineOffset + (b * (buttonHeight + offset)));
                    }
                }
                _OD.FrmOM.axOman.closedevice(_OD.Serial);
                _OD.FrmOM.axOman.opendevice(_OD.Serial, 44);
                _OD.FrmOM.axOman.omprint("G");

                //Ziffer von 0 bis 9

                for (int j = 0; j <= 9; j++)
                {

                    // Digits use codes 48–57. Starting from ka = 2, the row breaks after '3' and
                    // again after '9', which leaves b = 6 and ka = 0.
                    channel = Convert.ToInt32('0') + j;
                    _OD.FrmOM.axOman.TouchButton(3, channel, 0, 0, "", Conv(channel));

                    ka++;
                    if (ka >= 6)
                    {
                        ka = 0;
                        b++;
                        _OD.FrmOM.axOman.graphiclocate(0, newLineOffset + (b * (buttonHeight + offset)));
                    }
                }

                //'Linie
                newLineOffset = newLineOffset + (b * (buttonHeight + offset));
                // With b = 6, newLineOffset has become 24 + 6*16 = 120. The separator is drawn at
                // y = 120 and 122, and the control keys start at y = 126.
                _OD.FrmOM.axOman.poly(1, Conv(0) + Conv(newLineOffset) + Conv(width) + Conv(newLineOffset));
                _OD.FrmOM.axOman.poly(1, Conv(0) + Conv(newLineOffset + 2) + Conv(width) + Conv(newLineOffset + 2));

                _OD.FrmOM.axOman.graphiclocate(0, newLineOffset + 6);
                _OD.FrmOM.axOman.TouchButton(3, 32, 0, 0, "", " ");
                // decimalpoint is both key code and label. LoadMarcostoGalvoniaDevice passes 46,
                // the character code of '.'.
                _OD.FrmOM.axOman.TouchButton(3, decimalpoint, 0, 0, "", Conv(decimalpoint));
                // 254 and 255 are the codes for these two keys in every keypad built in this
                // class, whatever okCode the caller passes.
                _OD.FrmOM.axOman.TouchButton(3, 254, 0, 0, "", Conv(17));//Backspace
                _OD.FrmOM.axOman.TouchButton(3, 255, 0, 0, "", "CL");//Cancel						

                _OD.FrmOM.axOman.GraphicLocateRel(2, 0);
                // GraphicLocateRel(2, 0) leaves a 2-pixel gap after the cancel key before the OK
                // key, which takes okCode (17 from LoadMarcostoGalvoniaDevice).
                _OD.FrmOM.axOman.TouchButton(3, okCode, 0, 0, "", "OK");

                _OD.FrmOM.axOman.setwindow((160 - width) / 2, (160 - height) / 2, width, height);
                _OD.FrmOM.axOman.graphiclocate(width - 8, 1);
                _OD.FrmOM.axOman.FontProp(h1 + i + lm + ml, ms + italic + relativeSpacing + br, 0);
                // The window is redefined first, then the cursor is placed at (3, 17) for ndigits
                // 20, just above the separator at y = 20.
                _OD.FrmOM.axOman.graphiclocate(width - ndigits * 8 + 3, 17);

                _OD.FrmOM.axOman.TouchEnable();
				
				_OD.FrmOM.axOman.flushkeyboard();
				// flushkeyboard comes immediately before getstring, as in the other input screens
				// here. getstring's last argument is the capped ndigits.
				_OD.FrmOM.axOman.getstring(255, 255, ndigits);
            }
            catch (Exception e)
            {
                WriteLog.OnLogFileEvent(new object(), new LogFileArgs(e, "CreateAlphNumericKeyboard", e.Message, "clsHelpFunc"));
            }
            finally
            {
                _OD.FrmOM.axOman.closedevice(_OD.Serial);
            }
        }
		#endregion

		#region private void CreateAlphNumericKeyboardGS(...)
		/// <param name="WindowTitle">Titel für die Maske</param>
		/// <param name="ndigits">Anzahl der Ziffern</param>
		/// <param name="decimalpoint">Decimalpunkt</param>
		/// <param name="macronr">Nummer für ein Makro</param>
		/// <param name="okCode">OK Code für die Taste OK</param>
		/// <param name="abortCode">Code für die Taste Abbruch</param>
        private void CreateAlphNumericKeyboardGS(string WindowTitle, int ndigits, int decimalpoint, int macronr, int okCode, int abortCode)
        {
            // Same layout as CreateAlphNumericKeyboard, but sent in four parts 'm', 'n', 'o' and
            // 'p'. Beside the input field it draws an 'X' close mark tied to abortCode, which
            // LoadMarcostoGalvoniaDevice sets to 18.
            try
            {
                int newLineOffset;
                int width;
                int height;
                int keyboardHeight;
                int buttonHeight, h1, i, lm, ml, ms, italic, relativeSpacing, br;
                int offset, channel;


                width = 160;
                height = 160;
                buttonHeight = 14;
                h1 = 1;
                i = 0;
                lm = 0;
                ml = 0;
                ms = 0;
                italic = 1;
                relativeSpacing = 0;
                br = 0;
                // Same cap as in CreateAlphNumericKeyboard: ndigits cannot exceed 20.
                if (!(ndigits < width / 8)) ndigits = (int)Math.Floor((double)width / 8);

                _OD.FrmOM.axOman.opendevice(_OD.Serial, 44);
                _OD.FrmOM.axOman.omprint("m");
                _OD.FrmOM.axOman.CLS();
                _OD.FrmOM.axOman.DefWindow(2, (160 - width) / 2, (160 - height) / 2, width, height);
                _OD.FrmOM.axOman.MsgWindow(0, WindowTitle);
                _OD.FrmOM.axOman.KeylinkMode(0);

                newLineOffset = 20;
                _OD.FrmOM.axOman.poly(1, Conv(0) + Conv(newLineOffset) + Conv(width) + Conv(newLineOffset));
                _OD.FrmOM.axOman.poly(1, Conv(0) + Conv(newLineOffset + 2) + Conv(width) + Conv(newLineOffset + 2));

                _OD.FrmOM.axOman.TouchReset();
                newLineOffset = 24;

                offset = 2;

                _OD.FrmOM.axOman.graphiclocate(0, newLineOffset);
                _OD.FrmOM.axOman.FontProp(h1 + i + lm + ml, ms + italic + relativeSpacing + br, 4);

                _OD.FrmOM.axOman.closedevice(_OD.Serial);
                _OD.FrmOM.axOman.opendevice(_OD.Serial, 44);
                _OD.FrmOM.axOman.omprint("n");

                //*********************************************************************

                int ka = 0, b = 0;

                for (int j = 1; j <= 26; j++)
                {

                    channel = Convert.ToInt32('A') - 1 + j;
                    _OD.FrmOM.axOman.TouchButton(3, channel, 0, 0, "", Conv(channel));

                    ka++;
                    if (ka >= 6)
                    {
                        ka = 0;
                        b++;
                        _OD.FrmOM.axOman.graphiclocate(0, newLineOffset + (b * (buttonHeight + offset)));
                    }
                }
                _OD.FrmOM.axOman.closedevice(_OD.Serial);
                _OD.FrmOM.axOman.opendevice(_OD.Serial, 44);
                _OD.FrmOM.axOman.omprint("o");

                //Ziffer von 0 bis 9

                for (int j = 0; j <= 9; j++)
                {

                    channel = Convert.ToInt32('0') + j;
                    _OD.FrmOM.axOman.TouchButton(3, channel, 0, 0, "", Conv(channel));

                    ka++;
                    if (ka >= 6)
                    {
                        ka = 0;
                        b++;
                        _OD.FrmOM.axOman.graphiclocate(0, newLineOffset + (b * (buttonHeight + offset)));
                    }
                }
                // the voucher screen runs 109 to 112 ('m' to 'p'): the keys below and the close button are part 'p'
                _OD.FrmOM.axOman.closedevice(_OD.Serial);
                _OD.FrmOM.axOman.opendevice(_OD.Serial, 44);
                _OD.FrmOM.axOman.omprint("p");

                //'Linie
                newLineOffset = newLineOffset + (b * (buttonHeight + offset));
                // As in the sibling method, b is 6 after letters and digits, so the lines lie at y
                // = 120 and 122 and the control keys at y = 126.
                _OD.FrmOM.axOman.poly(1, Conv(0) + Conv(newLineOffset) + Conv(width) + Conv(newLineOffset));
                _OD.FrmOM.axOman.poly(1, Conv(0) + Conv(newLineOffset + 2) + Conv(width) + Conv(newLineOffset + 2));

                _OD.FrmOM.axOman.graphiclocate(0, newLineOffset + 6);
                _OD.FrmOM.axOman.TouchButton(3, 32, 0, 0, "", " ");
                _OD.FrmOM.axOman.TouchButton(3, decimalpoint, 0, 0, "", Conv(decimalpoint));
                _OD.FrmOM.axOman.TouchButton(3, 254, 0, 0, "", Conv(17));//Backspace
                _OD.FrmOM.axOman.TouchButton(3, 255, 0, 0, "", "CL");//Cancel						

                _OD.FrmOM.axOman.GraphicLocateRel(2, 0);
                _OD.FrmOM.axOman.TouchButton(3, okCode, 0, 0, "", "OK");




                _OD.FrmOM.axOman.setwindow((160 - width) / 2, (160 - height) / 2, width, height);
                _OD.FrmOM.axOman.graphiclocate(width - 8, 1);
                
                //'Close Button 
                _OD.FrmOM.axOman.printoem ("X");
		        // The two rpoly strings and the GraphicLocateRel between them start from the
		        // cursor placed at (width - 8, 1) = (152, 1), where the 'X' text was printed.
		        _OD.FrmOM.axOman.rpoly (0,(Conv(8) + Conv(8)));
                _OD.FrmOM.axOman.GraphicLocateRel (248,0);
                _OD.FrmOM.axOman.rpoly (0,(Conv(8) + Conv(248)));
                // TouchRect ties the area from x = width - 13 = 147 to 160 and y = 0 to 15 to
                // abortCode. That area covers the close mark drawn just above.
                _OD.FrmOM.axOman.TouchRect (abortCode, width-13, 0, width, 15, 0, 0, "");

                
                _OD.FrmOM.axOman.FontProp(h1 + i + lm + ml, ms + italic + relativeSpacing + br, 0);
                _OD.FrmOM.axOman.graphiclocate(width - ndigits * 8 + 3, 17);

                _OD.FrmOM.axOman.TouchEnable();

                _OD.FrmOM.axOman.flushkeyboard();
                _OD.FrmOM.axOman.getstring(255, 255, ndigits);
            }
            catch (Exception e)
            {
                WriteLog.OnLogFileEvent(new object(), new LogFileArgs(e, "CreateAlphNumericKeyboard", e.Message, "clsHelpFunc"));
            }
            finally
            {
                _OD.FrmOM.axOman.closedevice(_OD.Serial);
            }
        }
		#endregion

		#region private void CreateTischplan(...)

        private void CreateTischplan(string WindowTitle, int ndigits, int decimalpoint, int macronr, int okCode, int abortCode)
        {

            // The table-entry keypad is sent in four parts. '3' holds the window and digit block,
            // '4' the function keys and ESC, 'i' only a cursor move, and 'D' the 'TISCH: ' label
            // and the input.
            try
            {

                int newLineOffset = 64;
                int width = 0;
                int height = 0;
                int keyboardHeight = 0;
                int buttonHeight, h1, i, lm, ml, ms, italic, relativeSpacing, br;
                int offset, channel;
                int pos = 30;

                width = 160;
                height = 160;

                buttonHeight = 14;
                h1 = 1;
                i = 0;
                lm = 0;
                ml = 0;
                ms = 0;
                italic = 1;
                relativeSpacing = 0;
                br = 0;

                // The 22 passed by LoadMarcostoGalvoniaDevice is cut to 20, so width - ndigits*8 +
                // 3 equals 3 in part 'D'.
                if (!(ndigits < width / 8)) ndigits = (int)Math.Floor((double)width / 8);


                _OD.FrmOM.axOman.opendevice(_OD.Serial, 44);
                _OD.FrmOM.axOman.omprint("3");
                _OD.FrmOM.axOman.flushkeyboard();
                // 66 is the character code of 'B', the section CreateBonierFenster sends with
                // initkeyboard. CreateRechnungsDruckMaske and KeylinkMacro run the same number.
                _OD.FrmOM.axOman.runmacro(66);
                _OD.FrmOM.axOman.SysMode(4);
                _OD.FrmOM.axOman.DefWindow(2, (160 - width) / 2, (160 - height) / 2, width, height);
                _OD.FrmOM.axOman.CLS();
                _OD.FrmOM.axOman.getstringmode();
                _OD.FrmOM.axOman.KeylinkMode(0);

                newLineOffset = 20;

                //'Grafiken nicht im Galvonia30
                _OD.FrmOM.axOman.poly(1, Conv(0) + Conv(newLineOffset) + Conv(width) + Conv(newLineOffset));
                _OD.FrmOM.axOman.poly(1, Conv(0) + Conv(newLineOffset + 2) + Conv(width) + Conv(newLineOffset + 2));
                _OD.FrmOM.axOman.TouchReset();
                newLineOffset = 24;
                
                offset = 2;
                
                //' ************************************
                _OD.FrmOM.axOman.graphiclocate(pos, newLineOffset);
                // Keys start at x = pos = 30. Each row moves down by buttonHeight + offset = 16,
                // so the four rows sit at y = 24, 40, 56 and 72.
                _OD.FrmOM.axOman.FontProp(h1 + i + lm + ml, ms + italic + relativeSpacing + br, 4);

                int ka = 0, b = 0;

                //*********************************************************************

                channel = Convert.ToInt32('7');
                _OD.FrmOM.axOman.TouchButton(3, channel, 0, 0, "", Conv(channel));
                channel = Convert.ToInt32('8');
                _OD.FrmOM.axOman.TouchButton(3, channel, 0, 0, "", Conv(channel));
                channel = Convert.ToInt32('9');
                _OD.FrmOM.axOman.TouchButton(3, channel, 0, 0, "", Conv(channel));

                b++;
                _OD.FrmOM.axOman.graphiclocate(pos, newLineOffset + b * (buttonHeight + offset));

                channel = Convert.ToInt32('4');
                _OD.FrmOM.axOman.TouchButton(3, channel, 0, 0, "", Conv(channel));
                channel = Convert.ToInt32('5');
                _OD.FrmOM.axOman.TouchButton(3, channel, 0, 0, "", Conv(channel));
                channel = Convert.ToInt32('6');
                _OD.FrmOM.axOman.TouchButton(3, channel, 0, 0, "", Conv(channel));

                b++;
                _OD.FrmOM.axOman.graphiclocate(pos, newLineOffset + b * (buttonHeight + offset));

                channel = Convert.ToInt32('1');
                _OD.FrmOM.axOman.TouchButton(3, channel, 0, 0, "", Conv(channel));
                channel = Convert.ToInt32('2');
                _OD.FrmOM.axOman.TouchButton(3, channel, 0, 0, "", Conv(channel));
                channel = Convert.ToInt32('3');
                _OD.FrmOM.axOman.TouchButton(3, channel, 0, 0, "", Conv(channel));
                // Backspace ends the third row, so that row holds four keys while the two above
                // hold three.
                _OD.FrmOM.axOman.TouchButton(3, 254, 0, 0, "", Conv(17));//Backspace

                b++;
                _OD.FrmOM.axOman.graphiclocate(pos, newLineOffset + b * (buttonHeight + offset));

                channel = Convert.ToInt32('0');
                _OD.FrmOM.axOman.TouchButton(3, channel, 0, 0, "", Conv(channel));
                // OK passes 72 as third argument where the digit keys pass 0; ESC further down
                // uses the same 72.
                _OD.FrmOM.axOman.TouchButton(3, okCode, 72, 0, "", "OK");//OK
                _OD.FrmOM.axOman.TouchButton(3, decimalpoint, 0, 0, "", Conv(decimalpoint));
                _OD.FrmOM.axOman.TouchButton(3, 255, 0, 0, "", "C");//Cancel
                b++;
                b++;

                //'2. Button-Gruppe
                _OD.FrmOM.axOman.closedevice(_OD.Serial);
                _OD.FrmOM.axOman.opendevice(_OD.Serial, 44);
                // After the two extra increments, b is 5. This group therefore starts at y = 24 +
                // 5*16 = 104, at the left edge instead of at pos.
                _OD.FrmOM.axOman.omprint("4");

                _OD.FrmOM.axOman.graphiclocate(0, newLineOffset + (b * (buttonHeight + offset)));
                // Codes 21, 22 and 23 do not overlap the keypad codes above: digits 48–57, okCode
                // 17, decimal 44 or 46, and 254/255.
                _OD.FrmOM.axOman.TouchButton(3, 21, 64, 0, "", "REKO");//ReKo
                _OD.FrmOM.axOman.TouchButton(3, 22, 64, 0, "", "O-TI");//Tisch containeriert
                _OD.FrmOM.axOman.TouchButton(3, 23, 64, 0, "", "Funkt");//Funktionen
                b++;

                newLineOffset = newLineOffset + (b * (buttonHeight + offset));

                // b is 6 now, so the line pair is drawn at y = 120 and 122, and ESC with code 24
                // sits at y = 126.
                _OD.FrmOM.axOman.poly(1, Conv(0) + Conv(newLineOffset) + Conv(width) + Conv(newLineOffset));
                _OD.FrmOM.axOman.poly(1, Conv(0) + Conv(newLineOffset + 2) + Conv(width) + Conv(newLineOffset + 2));

                _OD.FrmOM.axOman.graphiclocate(0, newLineOffset + 6);
                _OD.FrmOM.axOman.TouchButton(3, 24, 72, 0, "", "ESC");//Abbruch Macro			

                _OD.FrmOM.axOman.closedevice(_OD.Serial);
                _OD.FrmOM.axOman.opendevice(_OD.Serial, 44);
                // Part 'i' only moves the cursor to y = 120 + 6 + 18 = 144 and sends nothing else.
                _OD.FrmOM.axOman.omprint("i");
                _OD.FrmOM.axOman.graphiclocate(0, newLineOffset + 6 + 18);

                _OD.FrmOM.axOman.closedevice(_OD.Serial);
                _OD.FrmOM.axOman.opendevice(_OD.Serial, 44);
                _OD.FrmOM.axOman.omprint("D");

                _OD.FrmOM.axOman.FontProp(h1 + i + lm + ml, ms + italic + relativeSpacing + br, 0);
                // With ndigits 20 this is (4, 2). The second locate below puts the input at (48,
                // 2), to the right of the 'TISCH: ' text.
                _OD.FrmOM.axOman.graphiclocate(1 + (width - ndigits * 8 + 3), 2);

                _OD.FrmOM.axOman.printoem("TISCH: ");
                _OD.FrmOM.axOman.graphiclocate(45 + (width - ndigits * 8 + 3), 2);

                _OD.FrmOM.axOman.TouchEnable();
				// getstring takes the fixed 15 here, not ndigits.
				_OD.FrmOM.axOman.getstring(255, 255, 15);
            }
            catch (Exception e)
            {
                WriteLog.OnLogFileEvent(new object(), new LogFileArgs(e, "CreateTischplan2", e.Message, "clsHelpFunc"));
            }
            finally
            {
                _OD.FrmOM.axOman.closedevice(_OD.Serial);
            }
        }
		#endregion

		/// <summary>
		/// Builds the keypad titled by WindowTitle ('Retr/Zimmer' from LoadMarcostoGalvoniaDevice)
		/// in two parts, introduced with printoem("7") and printoem("R"). The first part holds the
		/// window, separator and digits; the second holds the control keys and the '+' marker. It
		/// ends with flushkeyboard and has no getstring.
		/// </summary>
		private void CreateDBOXRetrZi(string WindowTitle, int ndigits, int decimalpoint, int macronr, int okCode, int abortCode)
        {
            try
            {

                int newLineOffset = 0;
                int width = 0;
                int height = 0;
                int keyboardHeight = 0;
                int buttonHeight, h1, i, lm, ml, ms, italic, relativeSpacing, br;
                int offset, channel, pos = 30;

                width = 160;
                height = 160;
                buttonHeight = 14;
                h1 = 1;
                i = 0;
                lm = 0;
                ml = 0;
                ms = 0;
                italic = 1;
                relativeSpacing = 0;
                br = 0;
                if (!(ndigits < width / 8)) ndigits = (int)Math.Floor((double)width / 8);

                _OD.FrmOM.axOman.opendevice(_OD.Serial, 44);
                _OD.FrmOM.axOman.printoem("7");
                _OD.FrmOM.axOman.KeylinkMode(0);

                _OD.FrmOM.axOman.CLS();
                _OD.FrmOM.axOman.DefWindow(2, (160 - width) / 2, (160 - height) / 2, width, height);
                _OD.FrmOM.axOman.MsgWindow(0, WindowTitle);
                _OD.FrmOM.axOman.getstringmode();

                newLineOffset = 20;
                //'Grafiken nicht im Galvonia30
                _OD.FrmOM.axOman.poly(1, Conv(0) + Conv(newLineOffset) + Conv(width) + Conv(newLineOffset));
                _OD.FrmOM.axOman.poly(1, Conv(0) + Conv(newLineOffset + 2) + Conv(width) + Conv(newLineOffset + 2));

                _OD.FrmOM.axOman.TouchReset();
                newLineOffset = 24;

                offset = 2;
                //' ************************************
                _OD.FrmOM.axOman.graphiclocate(pos, newLineOffset);
                _OD.FrmOM.axOman.FontProp(h1 + i + lm + ml, ms + italic + relativeSpacing + br, 4);

                int ka = 0, b = 0;

                //*********************************************************************

                channel = Convert.ToInt32('7');
                _OD.FrmOM.axOman.TouchButton(3, channel, 0, 0, "", Conv(channel));
                channel = Convert.ToInt32('8');
                _OD.FrmOM.axOman.TouchButton(3, channel, 0, 0, "", Conv(channel));
                channel = Convert.ToInt32('9');
                _OD.FrmOM.axOman.TouchButton(3, channel, 0, 0, "", Conv(channel));

                // The pre-increment raises b before y is computed. The rows therefore land at y =
                // 40, 56 and 72 for b = 1, 2 and 3.
                _OD.FrmOM.axOman.graphiclocate(pos, newLineOffset + (++b * (buttonHeight + offset)));

                channel = Convert.ToInt32('4');
                _OD.FrmOM.axOman.TouchButton(3, channel, 0, 0, "", Conv(channel));
                channel = Convert.ToInt32('5');
                _OD.FrmOM.axOman.TouchButton(3, channel, 0, 0, "", Conv(channel));
                channel = Convert.ToInt32('6');
                _OD.FrmOM.axOman.TouchButton(3, channel, 0, 0, "", Conv(channel));

                _OD.FrmOM.axOman.graphiclocate(pos, newLineOffset + (++b * (buttonHeight + offset)));

                channel = Convert.ToInt32('1');
                _OD.FrmOM.axOman.TouchButton(3, channel, 0, 0, "", Conv(channel));
                channel = Convert.ToInt32('2');
                _OD.FrmOM.axOman.TouchButton(3, channel, 0, 0, "", Conv(channel));
                channel = Convert.ToInt32('3');
                _OD.FrmOM.axOman.TouchButton(3, channel, 0, 0, "", Conv(channel));

                _OD.FrmOM.axOman.graphiclocate(pos, newLineOffset + (++b * (buttonHeight + offset)));

                channel = Convert.ToInt32('0');
                _OD.FrmOM.axOman.TouchButton(3, channel, 0, 0, "", Conv(channel));

                // b becomes 4 here (y = 88) and 5 on the next line. newLineOffset is then 24 +
                // 5*16 = 104, and the separator is drawn at y = 104 and 106.
                _OD.FrmOM.axOman.graphiclocate(0, newLineOffset + (++b * (buttonHeight + offset)));

                b++;

                //'Linie
                newLineOffset = newLineOffset + (b * (buttonHeight + offset));

                _OD.FrmOM.axOman.poly(1, Conv(0) + Conv(newLineOffset) + Conv(width) + Conv(newLineOffset));
                _OD.FrmOM.axOman.poly(1, Conv(0) + Conv(newLineOffset + 2) + Conv(width) + Conv(newLineOffset + 2));
                _OD.FrmOM.axOman.closedevice(_OD.Serial);
                _OD.FrmOM.axOman.opendevice(_OD.Serial, 44);
                _OD.FrmOM.axOman.printoem("R");
                // The control keys of part 'R' start 3 pixels under the first stroke, at y = 107.
                _OD.FrmOM.axOman.graphiclocate(0, newLineOffset + 3);

                _OD.FrmOM.axOman.TouchButton(3, 254, 0, 0, "", Conv(17));//Backspace
                _OD.FrmOM.axOman.TouchButton(3, 255, 0, 0, "", "CL");//Cancel						

                _OD.FrmOM.axOman.GraphicLocateRel(2, 0);
                _OD.FrmOM.axOman.TouchButton(3, okCode, 72, 0, "", "OK");

                // The CANCEL key uses the fixed code 24, not abortCode; OK uses okCode, which is
                // 17 from the caller.
                _OD.FrmOM.axOman.TouchButton(3, 24, 8, 0, "", "CANCEL");

                int l = newLineOffset; ;
                _OD.FrmOM.axOman.setwindow((160 - width) / 2, (160 - height) / 2, width, height);
                _OD.FrmOM.axOman.FontProp(h1 + i + lm + ml, ms + italic + relativeSpacing + br, 0);
                // With ndigits capped to 20, the '+' is printed at (3, 17).
                _OD.FrmOM.axOman.graphiclocate(width - ndigits * 8 + 3, 17);
                _OD.FrmOM.axOman.printoem("+");

                _OD.FrmOM.axOman.TouchEnable();

                _OD.FrmOM.axOman.flushkeyboard();
            }
            catch (Exception e)
            {
                WriteLog.OnLogFileEvent(new object(), new LogFileArgs(e, "CreateDboxRetrZi", e.Message, "clsHelpFunc"));
            }
            finally
            {
                _OD.FrmOM.axOman.closedevice(_OD.Serial);
            }
        }
		#region public void RunMacro(int Number)
		/// <summary>
		/// Ein Makro im Galvonia ausführen.
		/// </summary>
		/// <param name="Number">Nummer des auszuführenden Makro im Galvonia</param>
        public void RunMacro(int Number)
        {
            // Methods here that send a lettered section open the device with 44. Calls like this
            // one, which only run or display something, use 16; FormatGalvonia is the one use of
            // 44 without a section. finally closes the device even when runmacro throws.
            try
            {
                _OD.FrmOM.axOman.opendevice(_OD.Serial, 16);
                _OD.FrmOM.axOman.runmacro(Number);
            }
            catch (Exception e)
            {
                WriteLog.OnLogFileEvent(new object(), new LogFileArgs(e, "RunMacro", e.Message, "clsHelpFunc"));
            }
            finally
            {
                _OD.FrmOM.axOman.closedevice(_OD.Serial);
            }
        }
		#endregion

		#region public void CreateTischeingabeMacro()
		/// <summary>
		/// Eine Ziffernfeldtastatur im Galvonia erstellen.
		/// </summary>
        public void CreateTischeingabeMacro()
        {
            // Unlike the lettered screen builders, this method sends no section letter, opens with
            // 16 and calls getstring before flushkeyboard. Keys start at x = 5. Rows sit at y = 40
            // + b*16, that is 40, 56, 72 and 88, and BACK sits at 120 after b has been raised
            // twice.
            try
            {
                int newLineOffset = 40;
                int spalte = 5;
                int buttonHeight = 14;
                int width = 160;
                int height = 160;

                _OD.FrmOM.axOman.opendevice(_OD.Serial, 16);
                _OD.FrmOM.axOman.clrscr();
                _OD.FrmOM.axOman.DefWindow(2, 0, 0, width, height);
                _OD.FrmOM.axOman.MsgWindow(0, "Tischeingabe");
				_OD.FrmOM.axOman.resettouch();
				_OD.FrmOM.axOman.getstringmode();
                _OD.FrmOM.axOman.selectfont(1);
                _OD.FrmOM.axOman.graphiclocate(spalte, 0);

                // The separator is at y = 35 and 37, lower than in the 160-pixel keypads, because
                // the key rows here begin at 40.
                newLineOffset = 35;
                //'Grafiken nicht im Galvonia30
                _OD.FrmOM.axOman.poly(1, Conv(0) + Conv(newLineOffset) + Conv(width) + Conv(newLineOffset));
                _OD.FrmOM.axOman.poly(1, Conv(0) + Conv(newLineOffset + 2) + Conv(width) + Conv(newLineOffset + 2));

                newLineOffset = 40;
                _OD.FrmOM.axOman.TouchReset();
                _OD.FrmOM.axOman.graphiclocate(spalte, newLineOffset);

                int ka = 0, b = 0;

                // The digit keys use their own character codes (55 = '7' down to 48 = '0'). The
                // function keys use 65–68, 70 and 71. Every key passes 8 as third argument except
                // OK, which passes 24.
                _OD.FrmOM.axOman.TouchButton(3, 55, 8, 0, "", "7");
                _OD.FrmOM.axOman.TouchButton(3, 56, 8, 0, "", "8");
                _OD.FrmOM.axOman.TouchButton(3, 57, 8, 0, "", "9");
                _OD.FrmOM.axOman.TouchButton(3, 65, 8, 0, "", "Rekorr");
                ka++;
                b++;
                _OD.FrmOM.axOman.graphiclocate(spalte, newLineOffset + (b * (buttonHeight + 2)));
                _OD.FrmOM.axOman.TouchButton(3, 52, 8, 0, "", "4");
                _OD.FrmOM.axOman.TouchButton(3, 53, 8, 0, "", "5");
                _OD.FrmOM.axOman.TouchButton(3, 54, 8, 0, "", "6");
                _OD.FrmOM.axOman.TouchButton(3, 66, 8, 0, "", "Bel Ti");
                ka++;
                b++;
                _OD.FrmOM.axOman.graphiclocate(spalte, newLineOffset + (b * (buttonHeight + 2)));
                _OD.FrmOM.axOman.TouchButton(3, 49, 8, 0, "", "1");
                _OD.FrmOM.axOman.TouchButton(3, 50, 8, 0, "", "2");
                _OD.FrmOM.axOman.TouchButton(3, 51, 8, 0, "", "3");
                _OD.FrmOM.axOman.TouchButton(3, 67, 8, 0, "", "B-Zeit");
                ka++;
                b++;
                _OD.FrmOM.axOman.graphiclocate(spalte, newLineOffset + (b * (buttonHeight + 2)));
                _OD.FrmOM.axOman.TouchButton(3, 48, 8, 0, "", "0");
                _OD.FrmOM.axOman.TouchButton(3, 68, 24, 0, "", "OK");
                _OD.FrmOM.axOman.TouchButton(3, 71, 8, 0, "", "C");//Cancel
                ka++;
                b++;
                b++;

                //'2. Button-Gruppe
                _OD.FrmOM.axOman.graphiclocate(spalte, newLineOffset + (b * (buttonHeight + 2)));
                _OD.FrmOM.axOman.TouchButton(3, 70, 8, 0, "", "BACK");

                newLineOffset = 5;
                _OD.FrmOM.axOman.selectfont(1);
                _OD.FrmOM.axOman.graphiclocate(spalte, newLineOffset);

                _OD.FrmOM.axOman.TouchEnable();
                // getstring(255, 255, 0) is issued before flushkeyboard here, the reverse of the
                // order in the keyboard builders.
                _OD.FrmOM.axOman.getstring(255, 255,0);
                _OD.FrmOM.axOman.flushkeyboard();
            }
            catch (Exception e)
            {
                WriteLog.OnLogFileEvent(new object(), new LogFileArgs(e, "CreateTischeingabeMacro", e.Message, "clsHelpFunc"));
            }
            finally
            {
                _OD.FrmOM.axOman.closedevice(_OD.Serial);
            }
        }
		#endregion
		#region public void InitMenuCardMacro()
		/// <summary>
		/// Das Menucard Makro in einem Galvonia bzw. Remote-Display initilaisieren.
		/// </summary>
		public void InitMenuCardMacro()
        {
            // Reads 400 bytes from offset 200 of GalvoniaLayout<WS>.bly and sends them twice: once
            // under 'S' together with the toolbar, once under 'T'. When the file is missing,
            // nothing is sent and only the two log lines are written.
            try
            {

                MenuCardFilename = clsVariablen.GetPathOM + "GalvoniaLayout" + _OD.WS + ".bly";
                WriteLog.WriteLogFile(_OD.WS + " " + _OD.Serial.ToString() + " InitMenuCard: Datei->" + MenuCardFilename);
                if (File.Exists(MenuCardFilename))
                {

                    //Bytearray welches in der Oman.bly ab Pos 200 abgelegt wird.
                    Byte[] bytes = new Byte[400];
                    using (FileStream stream = File.OpenRead(MenuCardFilename))
                    {
                        stream.Seek(200, SeekOrigin.Begin);
                        // Stream.Read may return fewer bytes than asked, and Debug.Assert only
                        // fires in debug builds. In a release build a short file leaves the unread
                        // tail of the array as zeros, and those zeros are sent along.
                        int readCount = stream.Read(bytes, 0, bytes.Length);
                        System.Diagnostics.Debug.Assert(readCount == bytes.Length, "Not enough bytes read from oman.bly");
                        stream.Close();
                    }

                    _OD.FrmOM.axOman.opendevice(_OD.Serial, 44);
                    _OD.FrmOM.axOman.printoem("S");
                    _OD.FrmOM.axOman.flushkeyboard();
                    _OD.FrmOM.axOman.CLS();
				
                    // ConvToString yields the letters G, H, I, J followed by a NUL character as
                    // the toolbar string.
                    _OD.FrmOM.axOman.InitToolbar(ConvToString((byte)'G', (byte)'H', (byte)'I', (byte)'J', (byte)'\0'));
                    // InitMenuCardPart1 and InitMenuCardPart2 receive the same 400 bytes decoded
                    // with Encoding.Default. Part 2 is sent under its own letter after
                    // getstringmode.
                    _OD.FrmOM.axOman.InitMenuCardPart1(System.Text.Encoding.Default.GetString(bytes));
                    
                    _OD.FrmOM.axOman.closedevice(_OD.Serial);
                    _OD.FrmOM.axOman.opendevice(_OD.Serial, 44);
                    _OD.FrmOM.axOman.printoem("T");
                    
                    _OD.FrmOM.axOman.getstringmode();
                    _OD.FrmOM.axOman.InitMenuCardPart2(System.Text.Encoding.Default.GetString(bytes));
                    _OD.FrmOM.axOman.closedevice(_OD.Serial); 
                }
                WriteLog.WriteLogFile(_OD.WS + " " + _OD.Serial.ToString() + " InitMenuCard beendet!");
            }
            catch (Exception e)
            {
                WriteLog.OnLogFileEvent(new object(), new LogFileArgs(e, "InitMenuCardMacro", e.Message, "clsHelpFunc"));
            }
        }
		#endregion

		#region public string ListTab(Byte size)
		/// <summary>
		/// Funktion für die formatierte Ausgabe der Liste WAGR. Wird Null übergeben bildet sich der Tabulator wieder zurück.
		/// </summary>
		/// <param name="size">Wieviele Leerstellen sollen bei eine Tabulator eingesetzt werden</param>
		/// <returns>Leerstellen als String</returns>
		public static string ListTab(byte size)
        {
            // Returns a tab character followed by byte 128 + size, decoded through code page 850.
            // ListTab(5) yields bytes 9 and 133, which LoadWarengruppen places between article
            // number and text. A size above 127 overflows the checked cast and throws.
            return System.Text.Encoding.GetEncoding(850).GetString(new byte[] { 9, checked((byte)(128 + size)) });
        }
		#endregion

		#region public static Byte[] ObjectToByteArray(Object obj)
		/// <summary>
		/// Konvertieren von Objekten zum Serialisieren
		/// </summary>
		/// <param name="obj">Objekt das konvertiert werden soll</param>
		/// <returns>Byte-Array des Objekts</returns>
		public static byte[] ObjectToByteArray(Object obj)
        {
            // BinaryFormatter writes the object graph into a memory stream, and its bytes are
            // returned. A SerializationException, such as from a type not marked serializable,
            // yields null. Other exceptions propagate, and the stream is closed in every case.
            MemoryStream fs = new MemoryStream();
            BinaryFormatter formatter = new BinaryFormatter();

            try
            {
                formatter.Serialize(fs, obj);
                return fs.ToArray();
            }
            catch (System.Runtime.Serialization.SerializationException)
            {
                return null;
            }
            finally
            {
                fs.Close();
            }
        }
		#endregion


        /// <summary>
        /// Turns the pipe-separated lines of _OD.OMDaten.OMList into lookup tables and stores them
        /// on OMDaten only after the whole list is parsed. An exception on any line is logged and
        /// leaves the tables already on OMDaten unchanged. Fields read: 0 group marker, 1 group
        /// code, 2 group name, 3 article number, 4 article text, 5 'BEIL', 6 'U', 7 side-dish card
        /// code, 8 '1'.
        /// </summary>
        public void LadeArtikelToOM()
        {
            // A 'U' in field 6 sets this flag, and it is cleared after every line with a non-blank
            // field 0. It therefore only ever describes the current line.
            bool sendMenu = false;

            string WGKurz = string.Empty;
            string gangkurz = string.Empty;

            string WGKurzAlt = string.Empty;
            string WGLang = string.Empty, artikelNummer = string.Empty;
            string artikeltext = string.Empty, Beilagekurz = string.Empty;

            string[] spalt;

            // Points at the article list of the group being filled. The same list object is the
            // value stored in hashartikel, so later Add calls update the table directly.
            List<string> artikel = new List<string>();
            List<GalvoniaDatenArtikel> arrayWGKurz = new List<GalvoniaDatenArtikel>();

            Hashtable hashartikel = new Hashtable();
            Hashtable hashBeilagen = new Hashtable();
            Hashtable hashBeilagenCard = new Hashtable();
            Hashtable hashKarteBeilagen = new Hashtable();
            Hashtable hashBeilGruppe = new Hashtable();

            // SortedDictionary keeps the dicGaenge entries ordered by number, whatever order the
            // lines arrive in.
            SortedDictionary<int, string> dicGaenge = new SortedDictionary<int, string>(); 

            List<string> tempDatenListe = _OD.OMDaten.OMList;

            try
            {
                foreach (string tempStr in tempDatenListe)
                {
                    // Split always gives at least one element. A line with fewer than five fields
                    // throws IndexOutOfRangeException on the reads below, which ends the whole
                    // parse in the catch block.
                    spalt = tempStr.Split('|');

                    string tempwg = spalt[0].Trim();
                    WGKurz = spalt[1].Trim();
                    WGLang = spalt[2].Trim();
                    artikelNummer = spalt[3].Trim();
                    artikeltext = spalt[4].Trim();

                    int gangIndexNummer = 0;
                    // Article numbers from 9900 to 9999 go into dicGaenge with their text, even on
                    // lines whose field 0 is blank. The first text for a number wins: a later
                    // '9901' line with other text is ignored.
                    if (int.TryParse(artikelNummer, out gangIndexNummer))
                    { 
                        if(gangIndexNummer >= 9900 && gangIndexNummer < 10000)
                        { 
                           if (!dicGaenge.ContainsKey(gangIndexNummer)) dicGaenge.Add(gangIndexNummer, artikeltext);
                        }
                    }

                    // A blank field 0 marks a line that carries no article; only the dicGaenge
                    // check above applies to it.
                    if (String.IsNullOrEmpty(tempwg.Trim()))
                    {
                        //kein Artikel bzw Warengruppe in der Zeile
                    }
                    else
                    {
                        // Field 5 is read without a length check, so every line with a non-blank
                        // field 0 needs at least six fields.
                        if (spalt[5] == "BEIL") //ist ein Beilagenartikel 
                        {
                            if (!hashBeilagen.Contains(artikelNummer)) hashBeilagen.Add(artikelNummer, true);
                        }
                        if (spalt.Length > 8)
                        { 
                          // Like hashBeilagen, hashBeilGruppe only uses its keys, with true as the
                          // value. Here the keys are the article numbers that have '1' in field 8.
                          if (spalt[8] == "1")//ist Beilagengruppenartikel
                          {
                             if (!hashBeilGruppe.Contains(artikelNummer)) hashBeilGruppe.Add(artikelNummer, true);
                          }
                        }
                        if(spalt.Length > 7)
                        { 
                           Beilagekurz = spalt[7].Trim();
                           if (!string.IsNullOrEmpty(Beilagekurz))
                           {
                              // Only the first non-empty field 7 per group code is kept in
                              // hashBeilagenCard, and hashKarteBeilagen records each such value
                              // once, with null as the value. Example: lines for group 'SP' with
                              // field 7 'BK' and then 'BX' store SP→BK and add only BK.
                              if (!hashBeilagenCard.Contains(WGKurz)) 
                              { 
                                 hashBeilagenCard.Add(WGKurz, Beilagekurz);
                                 if (!hashKarteBeilagen.Contains(Beilagekurz))
                                 {
                                    hashKarteBeilagen.Add(Beilagekurz, null);
                                 }
                              }
                           }
                        }


                        // A 'U' in field 6 sets sendMenu for this line. It adds a '|U' suffix to
                        // the stored entry and, when the line opens a new group, becomes the third
                        // constructor argument of that group's GalvoniaDatenArtikel.
                        if (spalt.Length >= 7)
                        {
                            //'Test ob es sich um ein Unterartikel handelt, nur wenn der Parameter 7 = U (für Unterartikel)ist.
                            if (spalt[6] == "U") sendMenu = true;
                        }

                        // Consecutive lines of one group append to its list. A group code that
                        // reappears after another group is skipped: hashartikel already has it,
                        // and WGKurzAlt is not updated. Example: lines for groups A, A, B, A store
                        // two A articles and one B article.
                        if (WGKurz == WGKurzAlt)
                        {
                            artikel = (List<string>)hashartikel[WGKurz];
                            if (sendMenu) artikel.Add(artikelNummer + "|" + artikeltext + "|U");
                            else artikel.Add(artikelNummer + "|" + artikeltext);
                        }
                        else
                        {
                            if (hashartikel.Contains(WGKurz))
                            {
                                //'noch mal durchlaufen
                            }
                            else
                            {
                                artikel = new List<string>();
                                //'NEU WGURTG einfügen für die Checkfunktion
                                arrayWGKurz.Add(new GalvoniaDatenArtikel(WGKurz, WGLang, sendMenu));
                                WGKurzAlt = WGKurz;
                                if (sendMenu) artikel.Add(artikelNummer + "|" + artikeltext + "|U");
                                else artikel.Add(artikelNummer + "|" + artikeltext);
                                hashartikel.Add(WGKurz, artikel);
                            }
                        }

                        //'Reeset des MenuSend Parameters
                        sendMenu = false;
                    }
                }
                // These assignments run only after the loop completes, so a failed parse never
                // replaces the tables with partial ones.
                _OD.OMDaten.HashArtikel = hashartikel;
                _OD.OMDaten.omListWG = arrayWGKurz;
                _OD.OMDaten.HashBeilagen = hashBeilagen;
                _OD.OMDaten.HashBeilproWg = hashBeilagenCard;
                _OD.OMDaten.HashKarteBeilage = hashKarteBeilagen;
                _OD.OMDaten.HashBeilGruppe = hashBeilGruppe;
                _OD.OMDaten.DicGaenge = dicGaenge;
            }
            catch (Exception e)
            {
                WriteLog.OnLogFileEvent(new object(), new LogFileArgs(e, "LadeArtikelToOM", e.Message, "clsHelpFunc"));
            }
        }


        public void SendingTestData()
        {
            bool ok = true;

            try
            {
                // Shows a warning line and three status lines, then closes the device. Exceptions
                // are not logged; the catch block only closes the device.
                _OD.FrmOM.axOman.opendevice(_OD.Serial, 16);
                _OD.FrmOM.axOman.CLS();

                _OD.FrmOM.axOman.Locate(1, 1);
                _OD.FrmOM.axOman.printoem("Gerät nicht ausschalten!");

                _OD.FrmOM.axOman.Locate(1, 3);
                _OD.FrmOM.axOman.printoem("Testdaten werden gesendet 1.");
                _OD.FrmOM.axOman.Locate(3, 3);
                _OD.FrmOM.axOman.printoem("Testdaten werden gesendet 2.");
                _OD.FrmOM.axOman.Locate(5, 3);
                _OD.FrmOM.axOman.printoem("Testdaten werden gesendet 3.");

                _OD.FrmOM.axOman.closedevice(_OD.Serial);
            }
            catch
            {
                _OD.FrmOM.axOman.closedevice(_OD.Serial);
            }
        }




        public void LoadBDToOM()
        {
            try
            {
                // Writes list 'BDXX' with the header 'Bediener' and one entry per BdList line:
                // field 1, trimmed, followed by character 13. Each entry is preceded by
                // SetListType(1, 0, 0, 0). Exceptions are swallowed without logging, and finally
                // closes the device.
                _OD.FrmOM.axOman.opendevice(_OD.Serial, 16);

                _OD.FrmOM.axOman.Locate(5, 3);
                _OD.FrmOM.axOman.CLS();
                _OD.FrmOM.axOman.printoem("Downloading Bediener");
                _OD.FrmOM.axOman.ListfileOpen("BDXX");
                _OD.FrmOM.axOman.SetListType(1, 0, 0, 0);
                _OD.FrmOM.axOman.printoem("Bediener" + Convert.ToChar(13).ToString());

                foreach (string tempStrGaeste in _OD.OMDaten.BdList)
                {
                    string[] tempStrGaesteList = tempStrGaeste.Split('|');
                    _OD.FrmOM.axOman.SetListType(1, 0, 0, 0);
                    // A line without '|' has no field 1 and throws here. That silently ends the
                    // download, keeping the entries already sent.
                    _OD.FrmOM.axOman.printoem(tempStrGaesteList[1].Trim() + Convert.ToChar(13));
                }
                _OD.FrmOM.axOman.ListfileClose();
            }
            catch (Exception)
            {
            }
            finally
            {
                _OD.FrmOM.axOman.closedevice(_OD.Serial);
            }
        }




        public void LoadGAToOM()
        {
            try
            {
                // With up to 249 guests, all names go into the single list 'GAXY', and
                // HashGaListen is set to null. With 250 or more, 'GAXY' becomes an index of four
                // links, and the guests are split into 'GAXA', 'GAXG', 'GAXM' and 'GAXS', whose
                // contents HashGaListen keeps.
                if (_OD.OMDaten.GaList.Count < 250)
                {
                    _OD.OMDaten.HashGaListen = null;

                    _OD.FrmOM.axOman.opendevice(_OD.Serial, 16);

                    _OD.FrmOM.axOman.Locate(5, 3);
                    _OD.FrmOM.axOman.CLS();
                    _OD.FrmOM.axOman.printoem("Downloading GaesteListe");
                    _OD.FrmOM.axOman.ListfileOpen("GAXY");
                    _OD.FrmOM.axOman.SetListType(1, 0, 0, 0);
                    _OD.FrmOM.axOman.printoem("Gästeliste" + Convert.ToChar(13).ToString());

                    foreach (string tempStrGaeste in _OD.OMDaten.GaList)
                    {
                        string[] tempStrGaesteList = tempStrGaeste.Split('|');
                        _OD.FrmOM.axOman.SetListType(1, 0, 0, 0);
                        _OD.FrmOM.axOman.printoem(tempStrGaesteList[1].Trim() + Convert.ToChar(13));
                    }

                    _OD.FrmOM.axOman.ListfileClose();
                }
                else
                { 
                    List<List<string>> tempStrList = new List<List<string>>();

                    _OD.FrmOM.axOman.opendevice(_OD.Serial, 16);

                    _OD.FrmOM.axOman.Locate(5, 3);
                    _OD.FrmOM.axOman.CLS();
                    _OD.FrmOM.axOman.printoem("Downloading GaesteListe");
                    _OD.FrmOM.axOman.ListfileOpen("GAXY");
                    // The index list is opened with SetListType(0, …). LoadWarengruppen opens
                    // 'WAGR' the same way, and its entries are also '->' links.
                    _OD.FrmOM.axOman.SetListType(0, 0, 0, 0);
                    _OD.FrmOM.axOman.printoem("Gästeliste" + Convert.ToChar(13).ToString());

                    SortedDictionary<string, string> tempGaListe = new SortedDictionary<string, string>();

                    //Gästeliste zuerst in Sortedliste legen
                    foreach (string tempStrGaeste in _OD.OMDaten.GaList)
                    {
                        string[] tempStrGaesteList = tempStrGaeste.Split('|');
                        // The key is field 1 untrimmed, so sorting follows the raw name, and a
                        // repeated name keeps only its first line. The default string comparer of
                        // SortedDictionary compares culture-sensitively.
                        if (!tempGaListe.ContainsKey(tempStrGaesteList[1])) tempGaListe.Add(tempStrGaesteList[1], tempStrGaeste);
                    }

                    //jetzt haben wir die Liste in der SortedList, diese wird jetzt in die Hashtable verteilt.
                    List<string> sortGaListe = new List<string>();
                    foreach (KeyValuePair<string, string> pai in tempGaListe)
                    {
                        sortGaListe.Add(pai.Value);
                    }

                    // Each link is built from the '->' label, characters 3 and 4, the target list
                    // name and character 13. This is the same layout as the 'WAGR' entries in
                    // LoadWarengruppen.
                    _OD.FrmOM.axOman.printoem("-> A - F" + Convert.ToChar(3) + Convert.ToChar(4) + "GAXA" + Convert.ToChar(13));
                    _OD.FrmOM.axOman.printoem("-> G - L" + Convert.ToChar(3) + Convert.ToChar(4) + "GAXG" + Convert.ToChar(13));
                    _OD.FrmOM.axOman.printoem("-> M - R" + Convert.ToChar(3) + Convert.ToChar(4) + "GAXM" + Convert.ToChar(13));
                    _OD.FrmOM.axOman.printoem("-> S - Z" + Convert.ToChar(3) + Convert.ToChar(4) + "GAXS" + Convert.ToChar(13));
                    _OD.FrmOM.axOman.ListfileClose();

                    int count = 0;
                    string tempStrKurz = "GAXA";
                    List<string> tempStrList2 = new List<string>();
                    // Each flag lets its letter open a new bucket only once. zaehler counts the
                    // entries of the bucket currently being filled.
                    bool ListA = false, ListG = false, ListM = false, ListS = false;

                    int zaehler = 0;
                    _OD.OMDaten.HashGaListen = new Hashtable();

                    foreach (string tempStrGaeste in sortGaListe)
                    {
                        string[] tempStrGaesteList = tempStrGaeste.Split('|');

                        // Only the first character decides, and only uppercase A, G, M and S
                        // switch buckets. Any other initial stays in the current bucket, so after
                        // sorting 'Becker' lands in the A bucket and 'Huber' in the G bucket. An
                        // empty name makes Substring throw ArgumentOutOfRangeException, which is
                        // logged.
                        switch (tempStrGaesteList[1].Substring(0, 1))
                        { //Groß geschrieben
                            case "A":
                                {
                                    // The A case replaces tempStrList2 without storing it, so
                                    // names sorted before the first 'A' name are not kept. The G,
                                    // M and S cases first store the current bucket under
                                    // tempStrKurz.
                                    if (!ListA)
                                    {
                                        zaehler = 0;
                                        ListA = true;
                                        tempStrList2 = new List<string>();
                                        tempStrKurz = "GAXA";
                                    }
                                    break;
                                }
                            case "G":
                                {
                                    if (!ListG)
                                    {
                                        zaehler = 0;
                                        ListG = true;
                                        _OD.OMDaten.HashGaListen.Add(tempStrKurz, tempStrList2);
                                        tempStrList2 = new List<string>();
                                        tempStrKurz = "GAXG";
                                    }
                                    break;
                                }
                            case "M":
                                {
                                    if (!ListM)
                                    {
                                        zaehler = 0;
                                        ListM = true;
                                        _OD.OMDaten.HashGaListen.Add(tempStrKurz, tempStrList2);
                                        tempStrList2 = new List<string>();
                                        tempStrKurz = "GAXM";
                                    }
                                    break;
                                }
                            case "S":
                                {
                                    if (!ListS)
                                    {
                                        zaehler = 0;
                                        ListS = true;
                                        _OD.OMDaten.HashGaListen.Add(tempStrKurz, tempStrList2);
                                        tempStrList2 = new List<string>();
                                        tempStrKurz = "GAXS";
                                    }
                                    break;
                                }
                        }


                        //wir setzen hier eine Grenze von 250 in die HashList, damit der Galvonia beim Draufgehen nicht einen Fehler bringt.
                        if (zaehler <= 250)
                        {
                            // zaehler runs 0, 1, 2… from the start of each bucket, so the test
                            // admits 251 entries per bucket. Later names are still counted but not
                            // stored.
                            tempStrList2.Add(tempStrGaeste);
                        }
                        zaehler++;

                    }

                    // The bucket still open when the loop ends is stored here. Without this line
                    // the last letter group would never reach HashGaListen.
                    _OD.OMDaten.HashGaListen.Add(tempStrKurz, tempStrList2);

                    // The four sub-lists are written in the fixed order A, G, M, S.
                    for (int i = 0; i < 4; i++)
                    {
                        switch (i)
                        {
                            case 0:
                                {
                                    tempStrKurz = "GAXA";
                                    break;
                                }
                            case 1:
                                {
                                    tempStrKurz = "GAXG";
                                    break;
                                }
                            case 2:
                                {
                                    tempStrKurz = "GAXM";
                                    break;
                                }
                            case 3:
                                {
                                    tempStrKurz = "GAXS";
                                    break;
                                }
                        }
                        // Each sub-list repeats the 'Gästeliste' header and uses type 1, as the
                        // short single list does, so both cases present their entries the same
                        // way.
                        _OD.FrmOM.axOman.ListfileOpen(tempStrKurz);
                        _OD.FrmOM.axOman.SetListType(1, 0, 0, 0);
                        _OD.FrmOM.axOman.printoem("Gästeliste" + Convert.ToChar(13).ToString());

                        // a letter no guest's name starts with leaves its list empty
                        tempStrList2 = _OD.OMDaten.HashGaListen[tempStrKurz] as List<string> ?? new List<string>();

                        foreach (string tempStrGaeste2 in tempStrList2)
                        {
                            string[] tempStrGaesteList = tempStrGaeste2.Split('|');
                            _OD.FrmOM.axOman.SetListType(1, 0, 0, 0);
                            _OD.FrmOM.axOman.printoem(tempStrGaesteList[1].Trim() + Convert.ToChar(13));
                        }
                        _OD.FrmOM.axOman.ListfileClose();
                    }
                }
            }
            catch (Exception e)
            {
                WriteLog.OnLogFileEvent(new object(), new LogFileArgs(e, "LoadGästeToOM", e.Message, "clsHelpFunc"));
            }
            finally
            {
                _OD.FrmOM.axOman.closedevice(_OD.Serial);
            }
        }

        public static void ShowMessageBox(GalvoniaDevice OD)
        {
            try
            {
                 // An empty or whitespace-only MSGBoxDaten is replaced by 'Meldung' before the box
                 // is shown. A null value makes Trim throw, and that exception is logged.
                 if (String.IsNullOrEmpty(OD.OMDaten.MSGBoxDaten.Trim())) OD.OMDaten.MSGBoxDaten = "Meldung";
                 if (String.IsNullOrEmpty(OD.OMDaten.Daten2.Trim())) OD.OMDaten.MSGBoxDaten = "Meldung";
                 OD.FrmOM.axOman.opendevice(OD.Serial, 16);
                 OD.FrmOM.axOman.flushkeyboard();
                 OD.FrmOM.axOman.MsgBox(OD.OMDaten.MsgBoxMode, OD.FrmOM.axOman.convertoem(OD.OMDaten.MSGBoxDaten), OD.FrmOM.axOman.convertoem(OD.OMDaten.Daten2));      
            }
            catch (Exception e)
            {
                WriteLog.OnLogFileEvent(new object(), new LogFileArgs(e, "ShowMessageBox", e.Message, "clsHelpFunc"));
            }
            finally
            {
                OD.FrmOM.axOman.closedevice(OD.Serial);
            }
        }

        public static void ShowMessageWithGetString(GalvoniaDevice OD)
        {
            try
            {
                // Same as ShowMessageBox, except that TouchEnable is called first and no defaults
                // are filled in. Errors are logged under the name 'ShowMessageBox'.
                OD.FrmOM.axOman.opendevice(OD.Serial, 16);
                OD.FrmOM.axOman.TouchEnable();
                OD.FrmOM.axOman.flushkeyboard();
                OD.FrmOM.axOman.MsgBox(OD.OMDaten.MsgBoxMode, OD.FrmOM.axOman.convertoem(OD.OMDaten.MSGBoxDaten), OD.FrmOM.axOman.convertoem(OD.OMDaten.Daten2));
            }
            catch (Exception e)
            {
                WriteLog.OnLogFileEvent(new object(), new LogFileArgs(e, "ShowMessageBox", e.Message, "clsHelpFunc"));
            }
            finally
            {
                OD.FrmOM.axOman.closedevice(OD.Serial);
            }
        }



        public void LoadWarengruppen()
        {
            // HashTempTest collects the article numbers listed under groups flagged
            // WGUntergruppeVorhanden. Those numbers name lists of their own in the last pass
            // below, and they are kept out of the 'WAGR' index.
            string tempStrWGK = string.Empty;
            Hashtable HashTempTest = new Hashtable();
            // Set right after opendevice, so the catch block only closes a device that was opened.
            // The finally block closes it again in every case.
            bool omswitch = false;

            try
            {
                _OD.FrmOM.axOman.opendevice(_OD.Serial, 16);
                
                omswitch = true;
                _OD.FrmOM.axOman.CLS();
                _OD.FrmOM.axOman.Locate(1, 1);
                _OD.FrmOM.axOman.printoem("Gerät nicht ausschalten!");

                _OD.FrmOM.axOman.Locate(1, 3);
                _OD.FrmOM.axOman.printoem("Artikel werden geladen");
                //'WG-Liste öffnen
                _OD.FrmOM.axOman.ListfileOpen("WAGR");
                //'Listentyp setzen: kein Gang
                _OD.FrmOM.axOman.SetListType(0, 0, 0, 0);
                _OD.FrmOM.axOman.printoem("Sparten" + Convert.ToChar(13));
                //'Untergruppen zusammensuchen und in der HashList ablegen


                foreach (GalvoniaDatenArtikel tempStrList in _OD.OMDaten.omListWG)
                {
                    // Example: a flagged group 'GETR' with entries 'BIER|Bier|U' and 'WEIN|Wein'
                    // puts BIER and WEIN into HashTempTest. 'WAGR' then links GETR but not BIER or
                    // WEIN; list GETR links to lists BIER and WEIN; and those lists take their
                    // articles from HashArtikel["BIER"] and HashArtikel["WEIN"].
                    if (tempStrList.WGUntergruppeVorhanden)
                    {

                        List<string> tempList = (List<string>)_OD.OMDaten.HashArtikel[tempStrList.WGKurz];

                        if (tempList == null) continue;
                        foreach (string ste in tempList)
                        {
                            string[] tempStr = ste.Split('|');
                            if (tempStrList.WGUntergruppeVorhanden) if (!HashTempTest.Contains(tempStr[0].Trim())) HashTempTest.Add(tempStr[0].Trim(), tempStr[1]);

                        }
                    }
                }

                foreach (GalvoniaDatenArtikel tempStrList in _OD.OMDaten.omListWG)
                {
                    // Groups that appear as subgroup articles, or as side-dish card codes
                    // (HashKarteBeilage keys, filled from field 7 in LadeArtikelToOM), get no
                    // 'WAGR' entry. Their own lists are still written below.
                    if (!HashTempTest.Contains(tempStrList.WGKurz))
                    {
                        if(!_OD.OMDaten.HashKarteBeilage.Contains(tempStrList.WGKurz))
                        { 
                            WriteLog.WriteLogFile("Liste WAGR: " + tempStrList.WGKurz);  
                            //bei beilagen Karten nur die Warengruppen senden aber keine Warengruppe anlegen in der Luste WAGR                       
                            _OD.FrmOM.axOman.printoem("->" + tempStrList.WGBez + Convert.ToChar(3) + Convert.ToChar(4) + tempStrList.WGKurz + Convert.ToChar(13));
                        }
                    }
                }

                // The index is closed before any group list is opened, so only one list is open at
                // a time.
                _OD.FrmOM.axOman.ListfileClose();

                foreach (GalvoniaDatenArtikel tempStrList in _OD.OMDaten.omListWG)
                {
                    WriteLog.WriteLogFile("Warengruppe: " + tempStrList.WGKurz);  
                    _OD.FrmOM.axOman.ListfileOpen(tempStrList.WGKurz);
					
                    // Type 0 matches the link-only lists such as 'WAGR' and the 'GAXY' index. Type
                    // 1027 is used for every list whose entries are article lines.
                    if (tempStrList.WGUntergruppeVorhanden) _OD.FrmOM.axOman.SetListType(0, 0, 0, 0);
                    else _OD.FrmOM.axOman.SetListType(1027, 0, 0, 0);
                    
                    _OD.FrmOM.axOman.printoem(tempStrList.WGBez + Convert.ToChar(13));
					
					// LadeArtikelToOM adds each group to HashArtikel at the same moment it adds it
					// to omListWG. For tables built there, this branch therefore runs for every
					// group and closes the list.
					if (_OD.OMDaten.HashArtikel.Contains(tempStrList.WGKurz))
                    {
                        List<string> tempList = (List<string>)_OD.OMDaten.HashArtikel[tempStrList.WGKurz];

                        if (tempList != null)
                        {
							
                            foreach (string st in tempList)
                            {
                                string[] tempStr = st.Split('|');                                
                                if (tempStrList.WGUntergruppeVorhanden) _OD.FrmOM.axOman.printoem("->" + tempStr[1].Trim() + Convert.ToChar(3) + Convert.ToChar(4) + tempStr[0].Trim() + Convert.ToChar(13));
                                else { 
                                    if (_OD.OMDaten.ShowArtikelNummerInList) 
                                    {
                                        // With ShowArtikelNummerInList set, each line is the
                                        // trimmed number, ListTab(5) and the untrimmed text. For
                                        // example, '1234' is followed by a tab, byte 133 and
                                        // 'Pils'.
                                        _OD.FrmOM.axOman.printoem(tempStr[0].Trim() + ListTab(5) + tempStr[1] + Convert.ToChar(13));
                                    }
                                    else
                                    {
                                       _OD.FrmOM.axOman.printoem(tempStr[1] + Convert.ToChar(13));
                                    }
                                }
                            }
                        }
                        _OD.FrmOM.axOman.ListfileClose();
                    }
					
                    // Second pass for groups with subgroups. Each article number opens its own
                    // type-1027 list, headed by the article text and filled from the HashArtikel
                    // entry under the same code. A '|U' suffix in field 2 plays no part here.
                    if (_OD.OMDaten.HashArtikel.Contains(tempStrList.WGKurz) && tempStrList.WGUntergruppeVorhanden)
                    {
                        List<string> tempList = (List<string>)_OD.OMDaten.HashArtikel[tempStrList.WGKurz];
						
                        if (tempList != null)
                        {
                            foreach (string st in tempList)
                            {
                                string[] tempStr = st.Split('|');
                                _OD.FrmOM.axOman.ListfileOpen(tempStr[0].Trim());
                                _OD.FrmOM.axOman.SetListType(1027, 0, 0, 0);
                                _OD.FrmOM.axOman.printoem(tempStr[1].Trim() + Convert.ToChar(13));
								
								List<string> tempList2 = (List<string>)_OD.OMDaten.HashArtikel[tempStr[0].Trim()];
								
                                if (tempList2 == null)
                                {
                                    //Leere Warengruppe
                                }
                                else
                                {
									
                                    foreach (string st2 in tempList2)
                                    {                                        
                                        string[] tempStr2 = st2.Split('|');
                                        if (_OD.OMDaten.ShowArtikelNummerInList) _OD.FrmOM.axOman.printoem(tempStr2[0].Trim() + ListTab(5) + tempStr2[1] + Convert.ToChar(13));
                                        else _OD.FrmOM.axOman.printoem(tempStr2[1] + Convert.ToChar(13));
                                    }                                    
                                    _OD.FrmOM.axOman.ListfileClose();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                if (omswitch) { _OD.FrmOM.axOman.closedevice(_OD.Serial); }
                WriteLog.OnLogFileEvent(new object(), new LogFileArgs(e, "LoadWarengruppen", e.Message, "clsHelpFunc"));
            }
            finally
            {
                _OD.FrmOM.axOman.closedevice(_OD.Serial);
            }
        }

        //Hier werden Galvonia-Macros erstellt, die mittels Kasse-Befehle gestartet werden
        #region public void ShowNumPadMengeMacro(string titel, int mode, string macro)
        /// <param name="titel">Titel der Galvonia Ziffern-Makro-Maske</param>
        /// <param name="mode">Mode für das Ziffern-Makro</param>
        /// <param name="macro">Bezugszeichen für das Makro</param>
        public void ShowNumPadMengeMacro(string titel, int mode, string macro)
        {
            try
            {
                // Stores a number-entry screen under the letter given in macro.
                // LoadMarcostoGalvoniaDevice creates three of them: 'V' with mode 2, 'W' with mode
                // 7 and 'Y' with mode 16. Errors go to WriteLogFile with only the message.
                _OD.FrmOM.axOman.opendevice(_OD.Serial, 44);
                _OD.FrmOM.axOman.omprint(macro);
                _OD.FrmOM.axOman.flushkeyboard();
                _OD.FrmOM.axOman.SysMode(4);
                _OD.FrmOM.axOman.KeylinkMode(0);
                _OD.FrmOM.axOman.GetNumber(mode, titel);
                _OD.FrmOM.axOman.getstring(255, 255, 0);
            }
            catch (Exception e)
            {
                WriteLog.WriteLogFile(e.Message);
            }
            finally
            {
                _OD.FrmOM.axOman.closedevice(_OD.Serial);
            }
        }
        #endregion

        #region private void ShowBeforeFaxMacro()
        /// <summary>
        /// Überprüft ob eine Faxdrucken als Hinweis angezeigt werden muss.
        /// </summary>
        private void ShowBeforeFaxMacro()
        {

            //'Schriftattribute
            int h1 = 1;
            int i = 0;
            int lm = 0;
            int ml = 1;
            int ms = 0;
            int italic = 4;
            int relativeSpacing = 0;
            int br = 0;

            //'Beginn des Ziffernfeldmakros
            try
            {

                // Section 'Z' is a full-screen window with a single WEITER key, code 24. FontProp
                // receives 2 and 4, the attribute sums with ml = 1 and italic = 4, once before and
                // once after selectfont(1).
                _OD.FrmOM.axOman.opendevice(_OD.Serial, 44);
                _OD.FrmOM.axOman.omprint("Z");
                _OD.FrmOM.axOman.SysMode(4);
                _OD.FrmOM.axOman.DefWindow(0, 0, 0, 160, 160);
                _OD.FrmOM.axOman.CLS();
                _OD.FrmOM.axOman.getstringmode();
                _OD.FrmOM.axOman.TouchReset();

                //'Bildschirmaufbau
                _OD.FrmOM.axOman.Locate(4, 8);
                _OD.FrmOM.axOman.TouchButton(3, 24, 0, 0, "", "WEITER");
                _OD.FrmOM.axOman.TouchEnable();
                _OD.FrmOM.axOman.FontProp(h1 + i + lm + ml, ms + italic + relativeSpacing + br, 0);
                _OD.FrmOM.axOman.selectfont(1);
                _OD.FrmOM.axOman.FontProp(h1 + i + lm + ml, ms + italic + relativeSpacing + br, 0);
            }
            catch (Exception e)
            {
                WriteLog.WriteLogFile(e.Message);
            }
            finally
            {
                _OD.FrmOM.axOman.closedevice(_OD.Serial);
            }
        }
        #endregion
        #region private void ShowFax()
        /// <summary>
        /// Im Galvonia wird das Fax für die Bonierung der Speisen im Galvonia ausgegeben.
        /// </summary>
        private void ShowFax()
        {

            //'Beginn des Ziffernfeldmakros
            try
            {
                // Section 'O' shows GetFax(0) below a WEITER key with code 25. ShowFaxGr builds
                // the same screen under 'g', so both screens share key code 25.
                _OD.FrmOM.axOman.opendevice(_OD.Serial, 44);
                _OD.FrmOM.axOman.omprint("O");
                _OD.FrmOM.axOman.SysMode(4);
                _OD.FrmOM.axOman.DefWindow(0, 0, 0, 160, 160);
                _OD.FrmOM.axOman.CLS();
                _OD.FrmOM.axOman.getstringmode();
                _OD.FrmOM.axOman.TouchReset();
                _OD.FrmOM.axOman.flushkeyboard();
                //'Bildschirmaufbau
                _OD.FrmOM.axOman.Locate(4, 4);
                _OD.FrmOM.axOman.TouchButton(3, 25, 0, 0, "", "WEITER");
                _OD.FrmOM.axOman.TouchEnable();
                _OD.FrmOM.axOman.GetFax(0);
                _OD.FrmOM.axOman.getstring(255, 255, 0);
            }
            catch (Exception e)
            {
                WriteLog.WriteLogFile(e.Message);
            }
            finally
            {
                _OD.FrmOM.axOman.closedevice(_OD.Serial);
            }
        }
        #endregion
        #region private void ShowFaxGr()
        /// <summary>
        /// Im Galvonia das Bonierungs-Fax für die Getränke anzeigen.
        /// </summary>
        private void ShowFaxGr()
        {

            //'Beginn des Ziffernfeldmakros
            try
            {
                // Differs from ShowFax only in the letter 'g', the selectfont(1) call and
                // GetFax(1).
                _OD.FrmOM.axOman.opendevice(_OD.Serial, 44);
                _OD.FrmOM.axOman.omprint("g");
                _OD.FrmOM.axOman.SysMode(4);
                _OD.FrmOM.axOman.DefWindow(0, 0, 0, 160, 160);
                _OD.FrmOM.axOman.CLS();
                _OD.FrmOM.axOman.getstringmode();
                _OD.FrmOM.axOman.TouchReset();
                _OD.FrmOM.axOman.flushkeyboard();
                //'Bildschirmaufbau
                _OD.FrmOM.axOman.selectfont(1);
                _OD.FrmOM.axOman.Locate(4, 4);
                _OD.FrmOM.axOman.TouchButton(3, 25, 0, 0, "", "WEITER");
                _OD.FrmOM.axOman.TouchEnable();
                _OD.FrmOM.axOman.GetFax(1);
                _OD.FrmOM.axOman.getstring(255, 255, 0);
            }
            catch (Exception e)
            {
                WriteLog.WriteLogFile(e.Message);
            }
            finally
            {
                _OD.FrmOM.axOman.closedevice(_OD.Serial);
            }
        }
        #endregion


        public void LeerZeilen()
        {
            try
            {

                // Part '1' fills rows 1 to 8 with 80 spaces each, starting at column 0. Part 'H'
                // clears the screen and calls TouchReset.
                _OD.FrmOM.axOman.opendevice(_OD.Serial, 44);
                _OD.FrmOM.axOman.omprint("1");

                for (int j = 1; j <= 8; j++)
                {
                    _OD.FrmOM.axOman.Locate(0, j);
                    _OD.FrmOM.axOman.repeatsequence(80, " ");
                }
                _OD.FrmOM.axOman.closedevice(_OD.Serial);
                _OD.FrmOM.axOman.opendevice(_OD.Serial, 44);
                _OD.FrmOM.axOman.omprint("H");
                _OD.FrmOM.axOman.CLS();
                _OD.FrmOM.axOman.TouchReset();
            }

            catch (Exception e)
            {
                WriteLog.OnLogFileEvent(new object(), new LogFileArgs(e, "LeerZeilen", e.Message, "clsHelpFunc"));
            }
            finally
            {
                _OD.FrmOM.axOman.closedevice(_OD.Serial);
            }

        }



        public void KeylinkMacro()
        {
            try
            {
                // Section 'h' sets KeylinkMode(0) and runs 66, the character code of 'B', the
                // section CreateBonierFenster sends. closedevice runs inside the try and again in
                // finally.
                _OD.FrmOM.axOman.opendevice(_OD.Serial, 44);
                _OD.FrmOM.axOman.omprint("h");
                _OD.FrmOM.axOman.KeylinkMode(0);
                _OD.FrmOM.axOman.runmacro(66);
                _OD.FrmOM.axOman.closedevice(_OD.Serial);
            }
            catch (Exception e)
            {
                WriteLog.OnLogFileEvent(new object(), new LogFileArgs(e, "LeerZeilen", e.Message, "clsHelpFunc"));
            }
            finally
            {
                _OD.FrmOM.axOman.closedevice(_OD.Serial);
            }
        }

        #region private void CreateBonierFenster()
        /// <summary>
        /// Builds the ordering screen in six parts. 'A', 'B' and 'C' each hold one initkeyboard
        /// string; 'b' and 'c' hold the touch zones for rows 1–4 and 5–8; '2' holds the screen
        /// itself, which runs 65, 98 and 99, the character codes of 'A', 'b' and 'c'. Changing one
        /// of these letters needs the matching runmacro number changed with it.
        /// </summary>
        private void CreateBonierFenster()
        {

            //'Schriftattribute
            int h1 = 1;
            int i = 0;
            int lm = 0;
            int ml = 1;
            int ms = 0;
            int italic = 4;
            int relativeSpacing = 0;
            int br = 0;
            int Button = 32;
            int USERBKG = 128;
            int USERFRAME = 64;
            int USERTXT = 8;
            int ks = 0;
            int spalte = 5;
            int buttonHeight = 14;
            int newLineOffset = 0;

            try
            {

                //'Bonierfenster
                _OD.FrmOM.axOman.opendevice(_OD.Serial, 44);
                _OD.FrmOM.axOman.omprint("A");
                // Each initkeyboard string is 'L', then 70 repeated characters, then four bytes
                // from ConvToString2: 75 characters in all.
                _OD.FrmOM.axOman.initkeyboard("L" + new string((char)31, 70) + ConvToString2(17, 248, 17, 17));
                _OD.FrmOM.axOman.closedevice(_OD.Serial);

                _OD.FrmOM.axOman.opendevice(_OD.Serial, 44);
                _OD.FrmOM.axOman.omprint("B");
                _OD.FrmOM.axOman.initkeyboard("L" + new string((char)0, 70) + ConvToString2(249, 248, 0, 0));
                _OD.FrmOM.axOman.closedevice(_OD.Serial);

                _OD.FrmOM.axOman.opendevice(_OD.Serial, 44);
                _OD.FrmOM.axOman.omprint("C");
                _OD.FrmOM.axOman.initkeyboard("L" + new string((char)0, 70) + ConvToString2(249, 248, 17, 0));
                _OD.FrmOM.axOman.closedevice(_OD.Serial);

                _OD.FrmOM.axOman.opendevice(_OD.Serial, 44);
                _OD.FrmOM.axOman.omprint("b");

                //Tastatur anlegen
                for (int j = 1; j <= 4; j++)
                {
                    _OD.FrmOM.axOman.Locate(0, j);
                    // Each row gets three zones, with IDs 100 + row, 110 + row and 120 + row and
                    // widths of 10, 55 and 13 spaces; row 3 thus has zones 103, 113 and 123. The
                    // flags are USERTXT + Button = 40.
                    _OD.FrmOM.axOman.TouchStart(100 + j, USERTXT + Button, 0, "");
                    _OD.FrmOM.axOman.repeatsequence(10, " ");
                    _OD.FrmOM.axOman.TouchStop();
                    _OD.FrmOM.axOman.TouchStart(110 + j, USERTXT + Button, 0, "");
                    _OD.FrmOM.axOman.repeatsequence(55, " ");
                    _OD.FrmOM.axOman.TouchStop();
                    _OD.FrmOM.axOman.TouchStart(120 + j, USERTXT + Button, 0, "");
                    _OD.FrmOM.axOman.repeatsequence(13, " ");
                    _OD.FrmOM.axOman.TouchStop();
                }
                _OD.FrmOM.axOman.closedevice(_OD.Serial);
                _OD.FrmOM.axOman.opendevice(_OD.Serial, 44);
                _OD.FrmOM.axOman.omprint("c");
                // Rows 5–8 repeat the pattern in part 'c', so IDs 105–108, 115–118 and 125–128
                // complete the set.
                for (int j = 5; j <= 8; j++)
                {
                    _OD.FrmOM.axOman.Locate(0, j);
                    _OD.FrmOM.axOman.TouchStart(100 + j, USERTXT + Button, 0, "");
                    _OD.FrmOM.axOman.repeatsequence(10, " ");
                    _OD.FrmOM.axOman.TouchStop();
                    _OD.FrmOM.axOman.TouchStart(110 + j, USERTXT + Button, 0, "");
                    _OD.FrmOM.axOman.repeatsequence(55, " ");
                    _OD.FrmOM.axOman.TouchStop();
                    _OD.FrmOM.axOman.TouchStart(120 + j, USERTXT + Button, 0, "");
                    _OD.FrmOM.axOman.repeatsequence(13, " ");
                    _OD.FrmOM.axOman.TouchStop();
                }
                _OD.FrmOM.axOman.closedevice(_OD.Serial);

                //'Bildschirmaufbau
                _OD.FrmOM.axOman.opendevice(_OD.Serial, 44);
                _OD.FrmOM.axOman.omprint("2");
                _OD.FrmOM.axOman.flushkeyboard();
                // 65, the code of 'A', runs before the screen is laid out. 98 and 99 below bring
                // in the zones of parts 'b' and 'c'.
                _OD.FrmOM.axOman.runmacro(65);
                _OD.FrmOM.axOman.SysMode(4);
                _OD.FrmOM.axOman.DefWindow(0, 0, 0, 160, 160);
                _OD.FrmOM.axOman.CLS();
                _OD.FrmOM.axOman.TouchReset();
                _OD.FrmOM.axOman.selectfont(0);
                _OD.FrmOM.axOman.KeylinkMode(1);
                _OD.FrmOM.axOman.Locate(0, 0);
                _OD.FrmOM.axOman.FontProp(h1 + i + lm + ml, ms + italic + relativeSpacing + br, 0);
                _OD.FrmOM.axOman.runmacro(98); //Tastatur 1
                _OD.FrmOM.axOman.runmacro(99); //Tastatur 2

                newLineOffset = 9;
                // ks + 9*16 = 144 puts the three buttons on the bottom line, starting at x = 5.
                _OD.FrmOM.axOman.graphiclocate(spalte, ks + (newLineOffset) * (buttonHeight + 2));

                //'Scroll-Up
                _OD.FrmOM.axOman.TouchButton(3, 29, USERFRAME, 0, "", "S");
                _OD.FrmOM.axOman.TouchButton(3, 30, USERFRAME, 0, "", "B");
                // The third button passes 4 and the list name 'WAGR', the index list
                // LoadWarengruppen writes, with code 0.
                _OD.FrmOM.axOman.TouchButton(3, 0, 4, 0, "WAGR", "P");
	
				//'Schließen
				_OD.FrmOM.axOman.Locate(22, 0);
				// Codes 26 and 27 are placed at column 22 of rows 0 and 9, with labels Conv(24)
				// and Conv(25). CreateSplittenFenster and its two variants use the same codes at
				// the same positions.
				_OD.FrmOM.axOman.TouchButton(3, 26, 0, 0, "", Conv(24));
				_OD.FrmOM.axOman.Locate(13, 0);
				_OD.FrmOM.axOman.TouchButton(3, 31, 0, 0, "", "Z");

				//'Eigene Listen
				_OD.FrmOM.axOman.Locate(22, 9);
				_OD.FrmOM.axOman.TouchButton(3, 27, 0, 0, "", Conv(25));
	
				_OD.FrmOM.axOman.TouchEnable();
            }
            catch (Exception e)
            {
                WriteLog.OnLogFileEvent(new object(), new LogFileArgs(e, "CreateBonierFenster", e.Message, "clsHelpFunc"));
            }
            finally
            {
                _OD.FrmOM.axOman.closedevice(_OD.Serial);
            }
        }
		#endregion

		#region public static void InitOM(GalvoniaDevice OD)
		/// <summary>
		/// Brings a device to a usable state. If Daten2 is not 'START', all sections are resent
		/// only when ReadChecksumFiles reports a mismatch; otherwise only the four start macros
		/// run. On 'START', the order flags are reset, and everything is resent when Daten is
		/// 'MACRO' or the checksums differ. Both paths then call clsCheckKasse unless
		/// DoNotCheckKasseStart is set, refresh the PC-side files and re-read the menu card into
		/// HashMenuArtikel.
		/// </summary>
		public static void InitOM(GalvoniaDevice OD)
        {
            // True only while this method holds the device open itself, so the catch block closes
            // it only then. It is cleared before calls that open the device on their own.
            bool omSwitch = false;
            try
            {

                WriteLog.WriteLogFile(OD.WS + " " + OD.Serial.ToString() + " InitOM Eintritt");

                if (!(OD.OMDaten.Daten2 == "START"))
                {

                    // A missing, unreadable or non-matching chk<serial>.bew leads to the full
                    // reload below; a match leads to the else branch that only runs the start
                    // macros.
                    if (!ReadChecksumFiles(OD.OMDaten.Checksumme1, OD.OMDaten.Checksumme2, OD.OMDaten.Checksumme3, OD.Serial))
                    {
                        OD.FrmOM.axOman.opendevice(OD.Serial, 16);
                        omSwitch = true;
                        WriteLog.WriteLogFile(OD.WS + " " + OD.Serial.ToString() + " InitOM");
                        OD.FrmOM.axOman.getstringmode();
                        OD.FrmOM.axOman.FaxEnable(1);

                        // The RAM disk is formatted only when the stored Checksumme1 is non-zero.
                        // The 'START' path below instead formats through FormatGalvonia whenever
                        // it reloads.
                        if (OD.OMDaten.Checksumme1 != 0) OD.FrmOM.axOman.RamdiskFormat();

                        OD.FrmOM.axOman.SysMode(4);
                        OD.FrmOM.axOman.DefWindow(0, 0, 0, 160, 160);
                        OD.FrmOM.axOman.CLS();
                        OD.FrmOM.axOman.printoem("INIT OM: " + OD.Serial.ToString() + " " + OD.WS);
                        // The device is closed here because LoadMarcostoGalvoniaDevice and the
                        // menu card loader open and close it themselves for each macro.
                        OD.FrmOM.axOman.closedevice(OD.Serial);

                        omSwitch = false;

                        clsHelpFunc HelpFunc = new clsHelpFunc(OD);

                        // LoadMarcostoGalvoniaDevice re-creates every section, and
                        // ReadGalvoniaArtikelFileMenuCardMACRO follows. Both run while this method
                        // has the device closed.
                        HelpFunc.LoadMarcostoGalvoniaDevice();

                        GalvoniaFilePCOM.ReadGalvoniaArtikelFileMenuCardMACRO(OD.WS, OD);

                        OD.FrmOM.axOman.opendevice(OD.Serial, 16);
                        // The same four macros, in the same order, end every path of this method.
                        // Only a reload is followed by GetInfo(0).
                        OD.FrmOM.axOman.runmacro((int)Makros.Letzter);
                        OD.FrmOM.axOman.runmacro((int)Makros.MenuCard);
                        OD.FrmOM.axOman.runmacro((int)Makros.BasicInitMacro);
                        OD.FrmOM.axOman.runmacro((int)Makros.Boniermodul);
                        //Daten vom OM anfordern
                        OD.FrmOM.axOman.GetInfo(0);
                        OD.FrmOM.axOman.closedevice(OD.Serial);
                    }
                    else
                    { 
                        //Nur StartMacro wird gestartet
                        OD.FrmOM.axOman.opendevice(OD.Serial, 16);
                        OD.FrmOM.axOman.runmacro((int)Makros.Letzter);
                        OD.FrmOM.axOman.runmacro((int)Makros.MenuCard);
                        OD.FrmOM.axOman.runmacro((int)Makros.BasicInitMacro);
                        OD.FrmOM.axOman.runmacro((int)Makros.Boniermodul);
                        OD.FrmOM.axOman.closedevice(OD.Serial);
                    }
               
                }
                else
                {
                    //'nur beim powerOn - ohne Neustart
                    bool sendDataOM = false;
                    // CreateMaskOK, NeedGetString, BonierfensterAktiv and IsProduktInfo are
                    // cleared before anything is sent to the device.
                    OD.OMDaten.CreateMaskOK = false;
                    OD.GetBonierfenster.NeedGetString = false;
                    OD.GetBonierfenster.BonierfensterAktiv = false;
                    OD.OMDaten.IsProduktInfo = false;

                    clsHelpFunc HelpFunc = new clsHelpFunc(OD);
                    
                    bool zustandOM = ReadChecksumFiles(OD.OMDaten.Checksumme1, OD.OMDaten.Checksumme2, OD.OMDaten.Checksumme3, OD.Serial);
                    //kontrolle ob OM läuft
                    if (OD.OMDaten.Daten == "MACRO" || !zustandOM)
                    {
                        // A reload happens when Daten is 'MACRO' or the checksum file does not
                        // match. FormatGalvonia runs first, so the sections are written after the
                        // RAM disk has been formatted.
                        HelpFunc.FormatGalvonia();
                        HelpFunc.LoadMarcostoGalvoniaDevice();
                        GalvoniaFilePCOM.ReadGalvoniaArtikelFileMenuCardMACRO(OD.WS, OD);
                        sendDataOM = true;
                    }

                    omSwitch = true;
                    OD.FrmOM.axOman.opendevice(OD.Serial, 16);
                    OD.FrmOM.axOman.runmacro((int)Makros.Letzter);
                    OD.FrmOM.axOman.runmacro((int)Makros.MenuCard);
                    OD.FrmOM.axOman.runmacro((int)Makros.BasicInitMacro);
                    OD.FrmOM.axOman.runmacro((int)Makros.Boniermodul);
                    if (sendDataOM) OD.FrmOM.axOman.GetInfo(0);
                    OD.FrmOM.axOman.closedevice(OD.Serial);
                    omSwitch = false;
                    WriteLog.WriteLogFile(OD.WS + " " + OD.Serial.ToString() + " InitOM - PowerOn - ohne Neustart");
                }

                //Kasse-Galvonia prüfen wenn die Kasse erreichbar ist
                if(!clsVariablen.DoNotCheckKasseStart)
                   clsCheckKasse.StartKasseIfNotRunning(OD.WS); 

                //OMFilePC Löschen
                GalvoniaFilePCOM.DeleteOMPCFile(OD.WS);


                //OM DATEI Kopie
                GalvoniaFilePCOM.CopyGalvoniaSaveFileToOriginal(OD.WS);


                //Menükarte einlesen und die HashTable in der OD-Klasse speichern
                OD.OMDaten.HashMenuArtikel = GalvoniaFilePCOM.ReadGalvoniaArtikelFileMenuCard(OD.WS);

                WriteLog.WriteLogFile(OD.WS + " " + OD.Serial.ToString() + " InitOM-ENDE");
            }
            catch (Exception e)
            {
                WriteLog.OnLogFileEvent(new object(), new LogFileArgs(e, "InitOM", e.Message, "clsHelpFunc"));
                if (omSwitch) OD.FrmOM.axOman.closedevice(OD.Serial);
            }

        }
		#endregion

		#region private void CreateRechnungsDruckMaske()
		/// <summary>
		/// Sends three parts: 'K' with the list 'MWST'; '5' with the list 'FORM' and the bill
		/// screen; and 'N' with the amount label and currency. clsVariablen.schweiz selects 'CHF'
		/// at column 8 or the Euro sign at column 10.
		/// </summary>
		private void CreateRechnungsDruckMaske()
        {

            //'Schriftattribute
            int h1 = 1;
            int i = 0;
            int lm = 0;
            int ml = 0;
            int ms = 0;
            int italic = 1;
            int relativeSpacing = 0;
            int br = 0;

            int newLineOffset = 0;
            int spalte = 5;
            int buttonHeight = 14;
            //'Beginn des Makros
            try
            {
                //'Rechnungsdruck Ja - Nein
                _OD.FrmOM.axOman.opendevice(_OD.Serial, 44);
                _OD.FrmOM.axOman.omprint("K");

                //'MWST-Rechnung Drucken
                _OD.FrmOM.axOman.ListfileOpen("MWST");
                // The header line is preceded by SetListType(1, 0, 0, 1) and each entry by
                // SetListType(1, 0, 0, 0).
                _OD.FrmOM.axOman.SetListType(1, 0, 0, 1);
                _OD.FrmOM.axOman.printoem("MWST-Rechnung drucken" + Convert.ToChar(13));
                _OD.FrmOM.axOman.SetListType(1, 0, 0, 0);
                _OD.FrmOM.axOman.printoem("MWST-Rechnung" + Convert.ToChar(13));
                _OD.FrmOM.axOman.SetListType(1, 0, 0, 0);
                _OD.FrmOM.axOman.printoem("keine MWST-Rechnung" + Convert.ToChar(13));

                _OD.FrmOM.axOman.ListfileClose();
                _OD.FrmOM.axOman.closedevice(_OD.Serial);
                _OD.FrmOM.axOman.opendevice(_OD.Serial, 44);
                _OD.FrmOM.axOman.omprint("5");
                //'welches Rechnungsformular
                _OD.FrmOM.axOman.ListfileOpen("FORM");
                _OD.FrmOM.axOman.SetListType(1, 0, 0, 1);
                _OD.FrmOM.axOman.printoem("Formulare 1-4" + Convert.ToChar(13));

                // 'FORM' uses the same header call as 'MWST', but its five entries are preceded by
                // SetEntryType instead of SetListType.
                _OD.FrmOM.axOman.SetEntryType(1, 0, 0, 0);
                _OD.FrmOM.axOman.printoem("Formular 1" + Convert.ToChar(13));
                _OD.FrmOM.axOman.SetEntryType(1, 0, 0, 0);
                _OD.FrmOM.axOman.printoem("Formular 2" + Convert.ToChar(13));
                _OD.FrmOM.axOman.SetEntryType(1, 0, 0, 0);
                _OD.FrmOM.axOman.printoem("Formular 3" + Convert.ToChar(13));
                _OD.FrmOM.axOman.SetEntryType(1, 0, 0, 0);
                _OD.FrmOM.axOman.printoem("Formular 4" + Convert.ToChar(13));
                _OD.FrmOM.axOman.SetEntryType(1, 0, 0, 0);
                _OD.FrmOM.axOman.printoem("kein Ausdruck" + Convert.ToChar(13));
                _OD.FrmOM.axOman.ListfileClose();

                // 66, the code of 'B', runs here as well, as in CreateTischplan and KeylinkMacro.
                _OD.FrmOM.axOman.runmacro(66);
                _OD.FrmOM.axOman.KeylinkMode(0);
                _OD.FrmOM.axOman.SysMode(4);
                _OD.FrmOM.axOman.DefWindow(2, 0, 0, 160, 160);
                _OD.FrmOM.axOman.CLS();
                _OD.FrmOM.axOman.FontProp(h1 + i + lm + ml, ms + italic + relativeSpacing + br, 0);

                _OD.FrmOM.axOman.TouchReset();
                
                newLineOffset = 0;
                spalte = 0;

                _OD.FrmOM.axOman.Locate(spalte, newLineOffset);
                _OD.FrmOM.axOman.TouchButton(3, 31, 0, 0, "", "ESC");//Abbruch Macro
                newLineOffset = 0;
                spalte = 8;
                _OD.FrmOM.axOman.Locate(spalte, newLineOffset);
                _OD.FrmOM.axOman.printoem("Rechnung");
                newLineOffset = 2;
                spalte = 0;
                _OD.FrmOM.axOman.Locate(spalte, newLineOffset);
                // This button passes 4 and the list name 'FORM' with code 0, the same pattern as
                // the 'WAGR' button in CreateBonierFenster.
                _OD.FrmOM.axOman.TouchButton(3, 00, 4, 0, "FORM", "Formular");
                newLineOffset = 3;
                spalte = 10;
                _OD.FrmOM.axOman.Locate(spalte, newLineOffset);

                _OD.FrmOM.axOman.closedevice(_OD.Serial);
                _OD.FrmOM.axOman.opendevice(_OD.Serial, 44);
                _OD.FrmOM.axOman.omprint("N");

                newLineOffset = 1;
                spalte = 1;
                _OD.FrmOM.axOman.Locate(spalte, newLineOffset);                
                _OD.FrmOM.axOman.printoem("Betrag:");

                // 'CHF' needs three columns where Euro() prints one sign, so the symbol starts at
                // column 8 in one case and 10 in the other. Both end before column 12, where the
                // cursor is left.
                if (clsVariablen.schweiz) spalte = 8; else spalte = 10;

                _OD.FrmOM.axOman.Locate(spalte, newLineOffset);

                //'Waehrungssymbol
                if (clsVariablen.schweiz)
                {
                    _OD.FrmOM.axOman.printoem("CHF");
                }
                else
                {
                    _OD.FrmOM.axOman.Euro();
                }


                spalte = 12;
                _OD.FrmOM.axOman.Locate(spalte, newLineOffset);
            }
            catch (Exception e)
            {
                WriteLog.OnLogFileEvent(new object(), new LogFileArgs(e, "CreateRechnungsDruckMaske", e.Message, "clsHelpFunc"));
                _OD.FrmOM.axOman.closedevice(_OD.Serial);
            }
            finally
            {
                _OD.FrmOM.axOman.closedevice(_OD.Serial);
            }
        }
		#endregion

		#region public void CreateFremdwaehrungEingabeMacro(string WindowTitle, int ndigits, int decimalpoint, int macronr, int okCode, int abortCode, int minus)
		/// <summary>
		/// Section 'I' is a numeric keypad at x = 30 with rows at y = 24, 40, 56 and 72; the last
		/// row holds 0, OK, C and the decimal key. After the separator come backspace and a key for
		/// minus, which LoadMarcostoGalvoniaDevice passes as 45, the code of '-'.
		/// </summary>
		public void CreateFremdwaehrungEingabeMacro(string WindowTitle, int ndigits, int decimalpoint, int macronr, int okCode, int abortCode, int minus)
        {
            try
            {

                int newLineOffset = 0;
                int width = 0;
                int height = 0;
                int keyboardHeight = 0;
                int buttonHeight, h1, i, lm, ml, ms, italic, relativeSpacing, br;
                int offset, channel;
                int pos = 30;

                width = 160;
                height = 160;

                buttonHeight = 14;
                h1 = 1;
                i = 0;
                lm = 0;
                ml = 0;
                ms = 0;
                italic = 1;
                relativeSpacing = 0;
                br = 0;
                // Same cap of 20 as in the other keypads. Here it only matters for the caller's
                // 22, since this screen places no input field.
                if (!(ndigits < width / 8)) ndigits = (int)Math.Floor((double)width / 8);

                _OD.FrmOM.axOman.opendevice(_OD.Serial, 44);
                _OD.FrmOM.axOman.omprint("I");
                _OD.FrmOM.axOman.flushkeyboard();
                _OD.FrmOM.axOman.TouchReset();
                _OD.FrmOM.axOman.SysMode(4);
                _OD.FrmOM.axOman.DefWindow(2, (160 - width) / 2, (160 - height) / 2, width, height);
                _OD.FrmOM.axOman.getstringmode();
                _OD.FrmOM.axOman.CLS();

                newLineOffset = 20;
                //'Grafiken nicht im Galvonia30
                _OD.FrmOM.axOman.poly(1, Conv(0) + Conv(newLineOffset) + Conv(width) + Conv(newLineOffset));
                _OD.FrmOM.axOman.poly(1, Conv(0) + Conv(newLineOffset + 2) + Conv(width) + Conv(newLineOffset + 2));

                //'************************************
                newLineOffset = 24;

                offset = 2;
                _OD.FrmOM.axOman.graphiclocate(pos, newLineOffset);
                _OD.FrmOM.axOman.FontProp(h1 + i + lm + ml, ms + italic + relativeSpacing + br, 4);

                int ka = 0, b = 0;

                //*********************************************************************

                channel = Convert.ToInt32('7');
                _OD.FrmOM.axOman.TouchButton(3, channel, 0, 0, "", Conv(channel));
                channel = Convert.ToInt32('8');
                _OD.FrmOM.axOman.TouchButton(3, channel, 0, 0, "", Conv(channel));
                channel = Convert.ToInt32('9');
                _OD.FrmOM.axOman.TouchButton(3, channel, 0, 0, "", Conv(channel));

                ka++;
                b++;
                _OD.FrmOM.axOman.graphiclocate(pos, newLineOffset + b * (buttonHeight + offset));


                channel = Convert.ToInt32('4');
                _OD.FrmOM.axOman.TouchButton(3, channel, 0, 0, "", Conv(channel));
                channel = Convert.ToInt32('5');
                _OD.FrmOM.axOman.TouchButton(3, channel, 0, 0, "", Conv(channel));
                channel = Convert.ToInt32('6');
                _OD.FrmOM.axOman.TouchButton(3, channel, 0, 0, "", Conv(channel));

                ka++;
                b++;
                _OD.FrmOM.axOman.graphiclocate(pos, newLineOffset + b * (buttonHeight + offset));

                channel = Convert.ToInt32('1');
                _OD.FrmOM.axOman.TouchButton(3, channel, 0, 0, "", Conv(channel));
                channel = Convert.ToInt32('2');
                _OD.FrmOM.axOman.TouchButton(3, channel, 0, 0, "", Conv(channel));
                channel = Convert.ToInt32('3');
                _OD.FrmOM.axOman.TouchButton(3, channel, 0, 0, "", Conv(channel));

                ka++;
                b++;
                _OD.FrmOM.axOman.graphiclocate(pos, newLineOffset + b * (buttonHeight + offset));

                channel = Convert.ToInt32('0');
                _OD.FrmOM.axOman.TouchButton(3, channel, 0, 0, "", Conv(channel));

                _OD.FrmOM.axOman.TouchButton(3, okCode, 0, 0, "", "OK");
                _OD.FrmOM.axOman.TouchButton(3, 255, 0, 0, "", "C");//Cancel

                _OD.FrmOM.axOman.TouchButton(3, decimalpoint, 0, 0, "", Conv(decimalpoint));

                b++;
                b++;

                //'Linie
                newLineOffset = newLineOffset + b * (buttonHeight + offset);
                // b is 3 after the digit rows and 5 after the two increments, so newLineOffset is
                // 24 + 5*16 = 104. The strokes are drawn at y = 104 and 106.
                _OD.FrmOM.axOman.poly(1, Conv(0) + Conv(newLineOffset) + Conv(width) + Conv(newLineOffset));
                _OD.FrmOM.axOman.poly(1, Conv(0) + Conv(newLineOffset + 2) + Conv(width) + Conv(newLineOffset + 2));

                // Backspace and minus sit at y = 110. GraphicLocateRel(2, 0) leaves a 2-pixel gap
                // between them.
                _OD.FrmOM.axOman.graphiclocate(0, newLineOffset + 6);
                _OD.FrmOM.axOman.TouchButton(3, 254, 0, 0, "", Conv(17));//Backspace

                _OD.FrmOM.axOman.GraphicLocateRel(2, 0);
                _OD.FrmOM.axOman.TouchButton(3, minus, 0, 0, "", Conv(minus));

            }
            catch (Exception e)
            {
                WriteLog.OnLogFileEvent(new object(), new LogFileArgs(e, "CreateFremdwaehrungEingabe", e.Message, "clsHelpFunc"));
            }
            finally
            {
                _OD.FrmOM.axOman.closedevice(_OD.Serial);
            }
        }
		#endregion

		#region public void CreateAnmeldungChefMacro(string WindowTitle, int ndigits, int decimalpoint, int macronr, int okCode, int abortCode, int uebersicht)
		/// <summary>
		/// Section 'q'. Unlike the keypads placed in pixels, its keys are positioned with Locate at
		/// column 3, rows 3 to 6. The final row, 8, holds C, OK and BED with codes 27, 28 and 29.
		/// </summary>
		public void CreateAnmeldungChefMacro(string WindowTitle, int ndigits, int decimalpoint, int macronr, int okCode, int abortCode, int uebersicht)
        {
            try
            {

                int newLineOffset = 0;
                int width = 0;
                int height = 0;
                int keyboardHeight = 0;
                int buttonHeight, h1, i, lm, ml, ms, italic, relativeSpacing, br;
                int offset, channel;
                int pos = 30;

                width = 160;
                height = 160;

                buttonHeight = 14;
                h1 = 1;
                i = 0;
                lm = 0;
                ml = 0;
                ms = 0;
                italic = 1;
                relativeSpacing = 0;
                br = 0;
                if (!(ndigits < width / 8)) ndigits = (int)Math.Floor((double)width / 8);

                _OD.FrmOM.axOman.opendevice(_OD.Serial, 44);
                _OD.FrmOM.axOman.omprint("q");
                _OD.FrmOM.axOman.flushkeyboard();
                _OD.FrmOM.axOman.TouchReset();
                _OD.FrmOM.axOman.SysMode(4);
                _OD.FrmOM.axOman.DefWindow(2, (160 - width) / 2, (160 - height) / 2, width, height);
                // The window title goes through convertoem; the title text contains 'ü'.
                _OD.FrmOM.axOman.MsgWindow(0, _OD.FrmOM.axOman.convertoem("Anmelden für"));
                _OD.FrmOM.axOman.getstringmode();
                _OD.FrmOM.axOman.CLS();

                newLineOffset = 40;

                //'************************************
                newLineOffset = 50;

                offset = 2;
                _OD.FrmOM.axOman.FontProp(h1 + i + lm + ml, ms + italic + relativeSpacing + br, 4);
                pos = 3;
                int templine = 3;
                // templine starts at 3 and rises by one per key row, so the rows land on 3, 4, 5
                // and 6 and the bottom buttons on 8.
                _OD.FrmOM.axOman.Locate(pos, templine);

                int ka = 0, b = 0;

                //*********************************************************************

                channel = Convert.ToInt32('7');
                _OD.FrmOM.axOman.TouchButton(3, channel, 0, 0, "", Conv(channel));
                channel = Convert.ToInt32('8');
                _OD.FrmOM.axOman.TouchButton(3, channel, 0, 0, "", Conv(channel));
                channel = Convert.ToInt32('9');
                _OD.FrmOM.axOman.TouchButton(3, channel, 0, 0, "", Conv(channel));

                ka++;
                b++;
                templine++;
                _OD.FrmOM.axOman.Locate(pos, templine);

                channel = Convert.ToInt32('4');
                _OD.FrmOM.axOman.TouchButton(3, channel, 0, 0, "", Conv(channel));
                channel = Convert.ToInt32('5');
                _OD.FrmOM.axOman.TouchButton(3, channel, 0, 0, "", Conv(channel));
                channel = Convert.ToInt32('6');
                _OD.FrmOM.axOman.TouchButton(3, channel, 0, 0, "", Conv(channel));

                ka++;
                b++;
                templine++;
                _OD.FrmOM.axOman.Locate(pos, templine);

                channel = Convert.ToInt32('1');
                _OD.FrmOM.axOman.TouchButton(3, channel, 0, 0, "", Conv(channel));
                channel = Convert.ToInt32('2');
                _OD.FrmOM.axOman.TouchButton(3, channel, 0, 0, "", Conv(channel));
                channel = Convert.ToInt32('3');
                _OD.FrmOM.axOman.TouchButton(3, channel, 0, 0, "", Conv(channel));

                ka++;
                b++;
                templine++;
                _OD.FrmOM.axOman.Locate(pos, templine);

                channel = Convert.ToInt32('0');
                _OD.FrmOM.axOman.TouchButton(3, channel, 0, 0, "", Conv(channel));
                // 'CL' keeps code 255, as in the other keypads. The separate 'C' key on row 8 uses
                // 27.
                _OD.FrmOM.axOman.TouchButton(3, 255, 0, 0, "", "CL");//Cancel

                b++;

                templine++;
                templine++;
                _OD.FrmOM.axOman.Locate(pos, templine);
                                
                _OD.FrmOM.axOman.TouchButton(3, 27, 0, 0, "", "C");//Cancel 
                _OD.FrmOM.axOman.TouchButton(3, 28, 0, 0, "", "OK");                
                _OD.FrmOM.axOman.TouchButton(3, 29, 0, 0, "", "BED");

            }
            catch (Exception e)
            {
                WriteLog.OnLogFileEvent(new object(), new LogFileArgs(e, "CreateFremdwaehrungEingabe", e.Message, "clsHelpFunc"));
            }
            finally
            {
                _OD.FrmOM.axOman.closedevice(_OD.Serial);
            }
        }
		#endregion

		#region private void CreateSplittenFenster()
		/// <summary>
		/// Builds the split screen in parts 'd' and 'e', the touch zones for rows 1–4 and 5–8, and
		/// part '8', the screen. Part '8' runs 67, 100 and 101, the character codes of 'C', 'd' and
		/// 'e'. CreateSplittenFensterOrdercard and CreateSplittenMBFenster reuse the same zones
		/// through 100 and 101.
		/// </summary>
		private void CreateSplittenFenster()
        {

            //'Schrifatattribute
            int h1 = 1;
            int i = 0;
            int lm = 0;
            int ml = 1;
            int ms = 0;
            int italic = 4;
            int relativeSpacing = 0;
            int br = 0;
            int Button = 32;
            int USERBKG = 128;
            int USERFRAME = 64;
            int USERTXT = 8;
            int ks = 0;
            int spalte = 5;
            int buttonHeight = 14;
            int newLineOffset = 0;

            try
            {

                //'Splittenfenster
                _OD.FrmOM.axOman.opendevice(_OD.Serial, 44);
                _OD.FrmOM.axOman.omprint("d");
                //Tastatur anlegen
                for (int j = 1; j <= 4; j++)
                {
                    _OD.FrmOM.axOman.Locate(0, j);
                    // Each row gets zones 100 + row and 120 + row of 30 spaces with USERTXT (8)
                    // only, and a middle zone 110 + row of 20 spaces with USERTXT + Button (40).
                    // That gives 30 + 20 + 30 = 80 characters per row, the width LeerZeilen
                    // blanks.
                    _OD.FrmOM.axOman.TouchStart(100 + j, USERTXT, 0, "");
                    _OD.FrmOM.axOman.repeatsequence(30, " ");
                    _OD.FrmOM.axOman.TouchStop();

                    _OD.FrmOM.axOman.TouchStart(110 + j, USERTXT + Button, 0, "");
                    _OD.FrmOM.axOman.repeatsequence(20, " ");
                    _OD.FrmOM.axOman.TouchStop();

                    _OD.FrmOM.axOman.TouchStart(120 + j, USERTXT, 0, "");
                    _OD.FrmOM.axOman.repeatsequence(30, " ");
                    _OD.FrmOM.axOman.TouchStop();
                }

                _OD.FrmOM.axOman.closedevice(_OD.Serial);
                _OD.FrmOM.axOman.opendevice(_OD.Serial, 44);
                _OD.FrmOM.axOman.omprint("e");

                for (int j = 5; j <= 8; j++)
                {
                    _OD.FrmOM.axOman.Locate(0, j);
                    _OD.FrmOM.axOman.TouchStart(100 + j, USERTXT, 0, "");
                    _OD.FrmOM.axOman.repeatsequence(30, " ");
                    _OD.FrmOM.axOman.TouchStop();

                    _OD.FrmOM.axOman.TouchStart(110 + j, USERTXT + Button, 0, "");
                    _OD.FrmOM.axOman.repeatsequence(20, " ");
                    _OD.FrmOM.axOman.TouchStop();

                    _OD.FrmOM.axOman.TouchStart(120 + j, USERTXT, 0, "");
                    _OD.FrmOM.axOman.repeatsequence(30, " ");
                    _OD.FrmOM.axOman.TouchStop();
                }

                _OD.FrmOM.axOman.closedevice(_OD.Serial);

                //'Bildschirmaufbau
                _OD.FrmOM.axOman.opendevice(_OD.Serial, 44);
                _OD.FrmOM.axOman.omprint("8");
                _OD.FrmOM.axOman.flushkeyboard();
                // 67 is the code of 'C', one of the three initkeyboard sections
                // CreateBonierFenster sends.
                _OD.FrmOM.axOman.runmacro(67);
                _OD.FrmOM.axOman.SysMode(4);
                _OD.FrmOM.axOman.DefWindow(0, 0, 0, 160, 160);
                _OD.FrmOM.axOman.CLS();
                _OD.FrmOM.axOman.TouchReset();
                _OD.FrmOM.axOman.selectfont(0);
                _OD.FrmOM.axOman.KeylinkMode(0);
                _OD.FrmOM.axOman.FontProp(h1 + i + lm + ml, ms + italic + relativeSpacing + br, 0);
                _OD.FrmOM.axOman.runmacro(100); //Tastatur 1
                _OD.FrmOM.axOman.runmacro(101); //Tastatur 2

                newLineOffset = 9;
                // ks is 0, so the buttons sit at y = 9*16 = 144 starting at x = 5. ESC uses code
                // 28 and UMBU code 29.
                _OD.FrmOM.axOman.graphiclocate(spalte, ks + (newLineOffset) * (buttonHeight + 2));

                _OD.FrmOM.axOman.TouchButton(3, 28, 0, 0, "", "ESC");

                _OD.FrmOM.axOman.TouchButton(3, 29, 0, 0, "", "UMBU");

                _OD.FrmOM.axOman.Locate(22, 0);
                _OD.FrmOM.axOman.TouchButton(3, 26, 0, 0, "", Conv(24));
		        _OD.FrmOM.axOman.Locate(22, 9);
		        _OD.FrmOM.axOman.TouchButton(3, 27, 0, 0, "", Conv(25));

		        _OD.FrmOM.axOman.TouchEnable();
            }
            catch (Exception e)
            {
                WriteLog.OnLogFileEvent(new object(), new LogFileArgs(e, "CreateBonierfenster", e.Message, "clsSplitten"));
            }
            finally
            {
                _OD.FrmOM.axOman.closedevice(_OD.Serial);
            }
        }
		#endregion



		/// <summary>
		/// Section 's' is the split screen again, with OC (code 30) added after ESC and UMB. It
		/// defines no zones of its own and draws them through runmacro(100) and runmacro(101), the
		/// parts 'd' and 'e' from CreateSplittenFenster.
		/// </summary>
		private void CreateSplittenFensterOrdercard()
		{
					
			try
            {
                //'Schrifatattribute
                int h1 = 1;
                int i = 0;
                int lm = 0;
                int ml = 1;
                int ms = 0;
                int italic = 4;
                int relativeSpacing = 0;
                int br = 0;
                int spalte = 5;
                int buttonHeight = 14;
                int newLineOffset = 0;
    			
                _OD.FrmOM.axOman.opendevice(_OD.Serial, 44);
                _OD.FrmOM.axOman.omprint("s");

                _OD.FrmOM.axOman.flushkeyboard();
                _OD.FrmOM.axOman.runmacro(67);
                _OD.FrmOM.axOman.SysMode(4);
                _OD.FrmOM.axOman.DefWindow(0, 0, 0, 160, 160);
                _OD.FrmOM.axOman.CLS();
                _OD.FrmOM.axOman.TouchReset();
                _OD.FrmOM.axOman.selectfont(0);
                _OD.FrmOM.axOman.KeylinkMode(0);
                _OD.FrmOM.axOman.FontProp(h1 + i + lm + ml, ms + italic + relativeSpacing + br, 0);
                _OD.FrmOM.axOman.runmacro(100); //Tastatur 1
                _OD.FrmOM.axOman.runmacro(101); //Tastatur 2

                newLineOffset = 9;
                _OD.FrmOM.axOman.graphiclocate(spalte, (newLineOffset) * (buttonHeight + 2));

                _OD.FrmOM.axOman.TouchButton(3, 28, 0, 0, "", "ESC");
                _OD.FrmOM.axOman.TouchButton(3, 29, 0, 0, "", "UMB");
                _OD.FrmOM.axOman.TouchButton(3, 30, 0, 0, "", "OC");

                _OD.FrmOM.axOman.Locate(22, 0);
                _OD.FrmOM.axOman.TouchButton(3, 26, 0, 0, "", Conv(24));
		        _OD.FrmOM.axOman.Locate(22, 9);
		        _OD.FrmOM.axOman.TouchButton(3, 27, 0, 0, "", Conv(25));
				

		        _OD.FrmOM.axOman.TouchEnable();
            }
            catch (Exception e)
            {
                WriteLog.OnLogFileEvent(new object(), new LogFileArgs(e, "CreateBonierfenster", e.Message, "clsSplitten"));
            }
            finally
            {
                _OD.FrmOM.axOman.closedevice(_OD.Serial);
            }
		}
		
		/// <summary>
		/// Section 'M' is the split screen with ESC at y = 144 and OK at Locate(15, 9). The zones
		/// again come from 100 and 101. OK uses code 30, the same code the OC key has in the 's'
		/// screen.
		/// </summary>
		private void CreateSplittenMBFenster()
		{
			//'Schrifatattribute
            int h1 = 1;
            int i = 0;
            int lm = 0;
            int ml = 1;
            int ms = 0;
            int italic = 4;
            int relativeSpacing = 0;
            int br = 0;
            int Button = 32;
            int USERBKG = 128;
            int spalte = 5;
            int buttonHeight = 14;
            int newLineOffset = 0;

            try
            {

                _OD.FrmOM.axOman.opendevice(_OD.Serial, 44);
                _OD.FrmOM.axOman.omprint("M");

                _OD.FrmOM.axOman.flushkeyboard();
                _OD.FrmOM.axOman.runmacro(67);
                _OD.FrmOM.axOman.SysMode(4);
                _OD.FrmOM.axOman.DefWindow(0, 0, 0, 160, 160);
                _OD.FrmOM.axOman.CLS();
                _OD.FrmOM.axOman.TouchReset();
                _OD.FrmOM.axOman.selectfont(0);
                _OD.FrmOM.axOman.KeylinkMode(0);
                _OD.FrmOM.axOman.FontProp(h1 + i + lm + ml, ms + italic + relativeSpacing + br, 0);
                _OD.FrmOM.axOman.runmacro(100); //Tastatur 1
                _OD.FrmOM.axOman.runmacro(101); //Tastatur 2

                newLineOffset = 9;
                _OD.FrmOM.axOman.graphiclocate(spalte, (newLineOffset) * (buttonHeight + 2));

                _OD.FrmOM.axOman.TouchButton(3, 28, 0, 0, "", "ESC");

                _OD.FrmOM.axOman.Locate(15, 9);
                _OD.FrmOM.axOman.TouchButton(3, 30, 0, 0, "", "OK");

                _OD.FrmOM.axOman.Locate(22, 0);
                _OD.FrmOM.axOman.TouchButton(3, 26, 0, 0, "", Conv(24));
                _OD.FrmOM.axOman.Locate(22, 9);
                _OD.FrmOM.axOman.TouchButton(3, 27, 0, 0, "", Conv(25));

                _OD.FrmOM.axOman.TouchEnable();
            }
            catch (Exception e)
            {
                WriteLog.OnLogFileEvent(new object(), new LogFileArgs(e, "CreateBonierfenster", e.Message, "clsSplitten"));
            }
            finally
            {
                _OD.FrmOM.axOman.closedevice(_OD.Serial);
            }
		}
		
		#region private void CreateFunktionenMaske()
		/// <summary>
		/// Section '9' is a window with 'Funktionen' at (7, 0) and an ESC key with code 10 at (3,
		/// 9). The last Locate leaves the cursor at (3, 3).
		/// </summary>
		private void CreateFunktionenMaske()
        {

            //'Schriftattribute
            int h1 = 1;
            int i = 0;
            int lm = 0;
            int ml = 1;
            int ms = 0;
            int italic = 4;
            int relativeSpacing = 0;
            int br = 0;
            int tempzeile = 0;
            int spalte = 5;
           // ************************
            //'Beginn des Makros
            try
            {
                _OD.FrmOM.axOman.opendevice(_OD.Serial, 44);
                _OD.FrmOM.axOman.omprint("9");


                _OD.FrmOM.axOman.CLS();
                _OD.FrmOM.axOman.SysMode(4);
                _OD.FrmOM.axOman.DefWindow(2, 0, 0, 160, 160);
                _OD.FrmOM.axOman.FontProp(h1 + i + lm + ml, ms + italic + relativeSpacing + br, 0);
                _OD.FrmOM.axOman.Locate(7, 0);
                _OD.FrmOM.axOman.printoem("Funktionen");
                tempzeile = 0;
                spalte = 0;

                _OD.FrmOM.axOman.TouchReset();
                tempzeile = 1;
                spalte = 1;
                _OD.FrmOM.axOman.Locate(spalte, tempzeile);

                tempzeile = 9;
                spalte = 3;
                _OD.FrmOM.axOman.Locate(spalte, tempzeile);
                _OD.FrmOM.axOman.TouchButton(3, 10, 0, 0, "", "ESC");
                tempzeile = 3;
                spalte = 3;
                _OD.FrmOM.axOman.Locate(spalte, tempzeile);
            }
            catch (Exception e)
            {
                WriteLog.OnLogFileEvent(new object(), new LogFileArgs(e, "CreateFunktionenMaske", e.Message, "clsDBoxFunktionen"));
            }
            finally
            {
                _OD.FrmOM.axOman.closedevice(_OD.Serial);
            }
        }
		#endregion
		#region private void CreateDbox2Buttons()
		/// <summary>
		/// Section '0' is a 160×100 window 20 pixels from the top, titled 'Meldung', with font 0
		/// and the cursor at (0, 2). ShowDboxDiv runs 48, the character code of '0', and prints
		/// into it.
		/// </summary>
		private void CreateDbox2Buttons()
        {
            try
            {
                _OD.FrmOM.axOman.opendevice(_OD.Serial, 44);
                _OD.FrmOM.axOman.omprint("0");
                _OD.FrmOM.axOman.flushkeyboard();
                _OD.FrmOM.axOman.CLS();
                _OD.FrmOM.axOman.KeylinkMode(0);
                _OD.FrmOM.axOman.TouchReset();
                _OD.FrmOM.axOman.DefWindow(2, 0, 20, 160, 100);
                _OD.FrmOM.axOman.MsgWindow(0, "Meldung");

                int newLineOffset = 15;
                int pos = 5;

                _OD.FrmOM.axOman.selectfont(0);
                pos = 0;
                newLineOffset = 2;
                _OD.FrmOM.axOman.Locate(pos, newLineOffset);
            }
            catch (Exception e)
            {
                WriteLog.OnLogFileEvent(new object(), new LogFileArgs(e, "CreateDbox2Buttons", e.Message, "clsHelpFunc"));
            }
            finally
            {
                _OD.FrmOM.axOman.closedevice(_OD.Serial);
            }
        }
		#endregion
		#region public void LoadMarcostoGalvoniaDevice()
		/// <summary>
		/// Sends every lettered section in one pass. Each called method opens and closes the device
		/// itself and logs its own send errors. No section letter is used by two of the methods
		/// called here.
		/// </summary>
		public void LoadMarcostoGalvoniaDevice()
        {

            InitMenuCardMacro();
          
            LeerZeilen();

            CreateBonierFenster();

            // clsVariablen.schweiz selects '.' (46) or ',' (44) as the decimal key; 17 and 31 are
            // the OK and abort codes.
            if (clsVariablen.schweiz) CreateTischplan("Tischeingabe", 22, Convert.ToInt32('.'), (int)Makros.Tischeingabe, 17, 31);
            else CreateTischplan("Tischeingabe", 22, Convert.ToInt32(','), (int)Makros.Tischeingabe, 17, 31);
            
            CreateRechnungsDruckMaske();
            CreateMaskAnmeldung();
            CreateDBOXRetrZi("Retr/Zimmer", 22, Convert.ToInt32('+'), (int)Makros.DboxRetourControl, 17, 31);
            CreateSplittenFenster();
			CreateSplittenFensterOrdercard();
			CreateSplittenMBFenster();
            CreateFunktionenMaske();
            CreateDbox2Buttons();
            CreateAlphNumericKeyboard("Artikeltext", 20, Convert.ToInt32('.'), (int)Makros.Alphanumerictastatur, 17, 31);
            // The 'Nummer' keyboard receives abortCode 18, which its close rectangle uses.
            CreateAlphNumericKeyboardGS("Nummer", 20, Convert.ToInt32('.'), (int)Makros.Alphanumerictastatur, 17, 18);

            if (clsVariablen.schweiz)
            {
                // Minus is code 45 in both variants; only the decimal key differs.
                CreateFremdwaehrungEingabeMacro("Rechnungsbetrag Fremdwährung", 22, Convert.ToInt32('.'), (int)Makros.fremdwwaehrungeingabe, 17, 31, 45);
            }
            else
            {
                CreateFremdwaehrungEingabeMacro("Rechnungsbetrag Fremdwährung", 22, Convert.ToInt32(','), (int)Makros.fremdwwaehrungeingabe, 17, 31, 45);
            }
            WriteLog.WriteLogFile(_OD.WS + " " + _OD.Serial.ToString() + " 11. Fremdwährungseingabe ");
            CreateAnmeldungChefMacro("Chef", 22, 0, (int)Makros.Anmeldungchef, 17, 16, 18);
            ShowFax();
            ShowFaxGr();
            // All three number-entry screens come from ShowNumPadMengeMacro and differ only in
            // title, mode and letter.
            ShowNumPadMengeMacro("Mengeneingabe", 2, "V");
            ShowNumPadMengeMacro("Preis", 7, "W");
            ShowNumPadMengeMacro("Tisch umbuchen", 16, "Y");
            ShowBeforeFaxMacro();
            KeylinkMacro();
        }
		#endregion
        #region public static void ShowDboxDiv(GalvoniaDevice OD)
        public static void ShowDboxDiv(GalvoniaDevice OD)
        {

            try
            {

                // Runs 48, the code of '0' that CreateDbox2Buttons sends, and prints Daten2
                // through convertoem at (1, 3). Errors are logged.
                OD.FrmOM.axOman.opendevice(OD.Serial, 16);
                OD.FrmOM.axOman.flushkeyboard();
                OD.FrmOM.axOman.runmacro(48);

                OD.FrmOM.axOman.Locate(1, 3);
                OD.FrmOM.axOman.omprint(OD.FrmOM.axOman.convertoem(OD.OMDaten.Daten2));

                OD.FrmOM.axOman.closedevice(OD.Serial);
            }
            catch (Exception e)
            {
                WriteLog.OnLogFileEvent(new object(), new LogFileArgs(e, "ShowDboxDiv", e.Message, "clsHelpFunc"));
            }
        }
		#endregion

		#region public static void AbortGalvonia(GalvoniaDevice OD)
		public static void AbortGalvonia(GalvoniaDevice OD)
        {
            try
            {
                // Calls abortdevice for the serial without opening the device first. Exceptions
                // are logged under the name 'ResetGalvonia'.
                int status = OD.FrmOM.axOman.abortdevice(OD.Serial);
            }
            catch (Exception e)
            {
                WriteLog.OnLogFileEvent(new object(), new LogFileArgs(e, "ResetGalvonia", e.Message, "clsHelpFunc"));
            }
        }
		#endregion


        #region public static void PrintToRFPrinterStation(string dsPart, string ws)
        public static void PrintToRFPrinterStation(string dsPart, string ws)
        {
			// handle stays 0 when dsPart has no printer serial in hashPrinterSNR, or when that
			// serial has no handle in hashPrinterHandles.
			int handle = 0;
			string serNDrucker = string.Empty;
			Byte cut1 = 0x1D, cut2 = 0x56, cut3 = 0x42, cut4 = 0x00; //Cutter Befehl 
			
            // The file name is <dsPart>-<ws>.rec in GetPathOM; for example, dsPart 'K1' and ws '3'
            // give 'K1-3.rec'.
            string meineDatei = clsVariablen.GetPathOM + dsPart + "-" + ws + ".rec";
			if(clsVariablen.hashPrinterSNR.Contains(dsPart)) serNDrucker= clsVariablen.hashPrinterSNR[dsPart].ToString() ;
			if(clsVariablen.hashPrinterHandles.Contains(serNDrucker)) handle = (int)clsVariablen.hashPrinterHandles[serNDrucker];
			StreamReader sr = null;
			try
			{
				if (File.Exists(meineDatei))
				{ 
                    sr = new StreamReader(meineDatei, System.Text.Encoding.GetEncoding(1252));     
				    //hier wird der Druckcontroldaten gesendet

                    string line = string.Empty;

						while ((line = sr.ReadLine()) != null)
						{
						// Each line is sent separately, with '\n' appended before OEM conversion,
						// because ReadLine strips the line ending.
						clsVariablen.frmOM.axOman.printprinter(handle, clsVariablen.frmOM.axOman.convertoem(line+'\n'));
						}
				}
               // The two trailing newlines and the four-byte sequence below are sent even when the
               // file does not exist. An IOException is swallowed; other errors are logged under
               // the name 'PrintBillToGuertel'.
               clsVariablen.frmOM.axOman.printprinter(handle, clsVariablen.frmOM.axOman.convertoem("\n\n"));
               string cutString = System.Text.Encoding.Default.GetString(new Byte[] { cut1, cut2, cut3, cut4 });
               clsVariablen.frmOM.axOman.printprinter(handle, clsVariablen.frmOM.axOman.convertoem( cutString));
						
			}
			catch (IOException)
			{
			}
			catch (Exception e)
			{
                WriteLog.OnLogFileEvent(new object(), new LogFileArgs(e, "PrintBillToGuertel", e.Message, "clsHelpFunc"));
			}
			finally
			{
			    if (sr != null) sr.Close();
			}
        }
        #endregion

        #region public static void PrintBillToOMGuertel(GalvoniaDevice OD)
        public static void PrintBillToOMGuertel(GalvoniaDevice OD)
        {
			StreamReader sr = null;
			try
			{
				// Sends OM<WS>.rec from GetPathOM to the device itself rather than to a printer
				// handle. The output is four setup sequences, one framed sequence per line, a
				// closing sequence and a prompt with two texts. Nothing is sent when the file is
				// missing.
				string meineDatei = clsVariablen.GetPathOM+"OM" + OD.WS + ".rec";

				if (File.Exists(meineDatei))
				{
					sr = new StreamReader(meineDatei, System.Text.Encoding.GetEncoding(1252));     
					Byte esc = 27, cs = 174, bce = 175;
					string tempstr = string.Empty;
					string stemp = string.Empty;
					//hier wird der Druckcontroldaten gesendet
					OD.FrmOM.axOman.opendevice(OD.Serial, 16);
					// The setup sequences are read from the 1252 file, but are built from fixed
					// byte arrays through Encoding.Default and passed to SendSequence unchanged.
					OD.FrmOM.axOman.SendSequence(System.Text.Encoding.Default.GetString(new Byte[] { esc, cs, 00, 02, 00, 00 }));
					OD.FrmOM.axOman.SendSequence(System.Text.Encoding.Default.GetString(new Byte[] { esc, bce, 01, 00 })); //AutoModus aus					
					OD.FrmOM.axOman.SendSequence(System.Text.Encoding.Default.GetString(new Byte[] { esc, bce, 09, 08, 00, 00, 00, 00, 00, 00, 00, 00 }));//formatierter Zeichensatz
					OD.FrmOM.axOman.SendSequence(System.Text.Encoding.Default.GetString(new Byte[] { esc, bce, 05, 10, 00, 00, 00, 00, 02, 02, 01, 00, 00, 00 }));//formatierter Zeichensatz

                    string line = string.Empty;
					//auslesen und senden der Zeilen vom Drucker
					while ((line = sr.ReadLine()) != null)
					{ 
						//Unterscheidung von Text und der Unterschrift
						if(line == OD.OMDaten.FilenameSignWithoutPath)
						{
						// A line equal to the signature file name is replaced by SignStream, which
						// is sent without a frame and without conversion.
						tempstr = OD.OMDaten.SignStream;
						OD.FrmOM.axOman.SendSequence(tempstr);
						}
						else
						{
                        tempstr = OD.FrmOM.axOman.convertoem(line) + "\r";
						// Each text line is framed by four bytes, the last of which is its length
						// after conversion plus '\r'; 'Summe 12,50' gives 11 + 1 = 12. A line
						// longer than 254 characters overflows the checked cast. That exception is
						// logged, and the remaining lines are not sent.
						OD.FrmOM.axOman.SendSequence(System.Text.Encoding.Default.GetString(new Byte[] { esc, bce, 03, checked((Byte)tempstr.Length) }) + tempstr);
						}
					}
					OD.FrmOM.axOman.SendSequence(System.Text.Encoding.Default.GetString(new Byte[] { esc, bce, 05, 10, 00, 00, 00, 00, 02, 02, 01, 00, 00, 00 }));//formatierter Zeichensatz
					OD.FrmOM.axOman.SendSequence(System.Text.Encoding.Default.GetString(new Byte[] { esc, bce, 27, 02, 150, 00 })); //PopupMeldung
                    // Each text ends with the character from ConvToString2(0). The frame byte
                    // holds the combined length of both texts including both terminators;
                    // 'ABBRECHEN' alone counts 10.
                    string eingabe1 = OD.FrmOM.axOman.convertoem("Rechnung wird an den Gürteldrucker gesendet!") + ConvToString2(0);
                    string eingabe2 = OD.FrmOM.axOman.convertoem("ABBRECHEN") + ConvToString2(0);
					OD.FrmOM.axOman.SendSequence(System.Text.Encoding.Default.GetString(new Byte[] { esc, bce, 02, checked((Byte)(eingabe1.Length + eingabe2.Length)) }) + eingabe1 + eingabe2);//Eingabe aktivieren
					OD.FrmOM.axOman.closedevice(OD.Serial);	
				}
			}
			catch (IOException e)
			{
			     // An IOException stops the send and is logged.
			     WriteLog.OnLogFileEvent(new object(), new LogFileArgs(e, "PrintBillToGuertel", e.Message, "clsHelpFunc"));
			}
			catch (Exception e)
			{
                WriteLog.OnLogFileEvent(new object(), new LogFileArgs(e, "PrintBillToGuertel", e.Message, "clsHelpFunc"));
			}
			finally
			{
			    if (sr != null) sr.Close();
			}
        }
        #endregion



        #region public static bool CheckIfKasseGalvoniaIsRunning()
        /// <summary>
        /// Looks for a process named "kassa" whose window title contains "Galvonia". Setting i past
        /// the end stops the loop at the first match.
        /// </summary>
        public static bool CheckIfKasseGalvoniaIsRunning()
        {
            // Returns true as soon as any 'kassa' process has 'Galvonia' in its trimmed main
            // window title. GetProcessesByName returns an empty array when none run, which gives
            // false.
            bool kasseGalvoniaProcess = false;

            Process[] KProcess = Process.GetProcessesByName("kassa");
            //hier Windowname überprüfen
            if (KProcess.Length != 0)
            {
                for (int i = 0; i < KProcess.Length; i++)
                {
                    // A process without a main window has an empty title and never matches. The
                    // else branch only sets false, the value the flag already holds before any
                    // match.
                    if ( KProcess[i].MainWindowTitle.Trim().Contains("Galvonia"))
                        { kasseGalvoniaProcess = true; i = KProcess.Length + 1; }
                    else kasseGalvoniaProcess = false;
                }
            }
            return kasseGalvoniaProcess;
        }
        #endregion

        #region public static void WriteChecksumtoFile(int sum1, int sum2, int sum3, int serial)
        public static void WriteChecksumtoFile(int sum1, int sum2, int sum3, int serial)
        {
            StreamWriter write = null;

            // Writes chk<serial>.bew, the file ReadChecksumFiles compares against, as three lines
            // in the order sum1, sum2, sum3, replacing any previous content. An IOException is
            // ignored; other errors are logged.
            string Filename = clsVariablen.GetPathOM + "chk" + serial.ToString() + ".bew";

            try
            {
                write = new StreamWriter(Filename, false);
                write.WriteLine(sum1.ToString());
                write.WriteLine(sum2.ToString());
                write.WriteLine(sum3.ToString());
            }
            catch (IOException)
            {
            }
            catch (Exception e)
            {
                WriteLog.WriteLogFile(e.Message);

            }
            finally
            {
               if(write != null) write.Close();
            }
        }
        #endregion



        #region public static void SperreFile()
        /// <summary>
        /// Keeps prStartGalvoniaEXE.bew open in the static stream until CloseSperreFile. It is
        /// opened with FileMode.OpenOrCreate, so a missing file is created.
        /// </summary>
        public static void SperreFile()
        {
            try
            {
                string Datei = clsVariablen.GetPathOM + "prStartGalvoniaEXE.bew";
                // File.Open with only a mode opens for read/write without sharing, so while
                // statFStream holds the file, another open of it fails. That IOException is
                // swallowed here and leaves statFStream as it was.
                statFStream = File.Open(Datei, FileMode.OpenOrCreate);
                

            }
            catch (IOException)
            {
            }
            catch (Exception)
            {
                statFStream.Close();
            }

        }
        #endregion


        public static void CloseSperreFile()
        {
            try
            {
                // Releases the file SperreFile opened. FileStream.Close on a stream that is
                // already closed has no effect.
                statFStream.Close();
            }
            catch (IOException)
            {
            }
            catch (Exception)
            {
                statFStream.Close();
            }
        }

        #region  public static bool ReadChecksumFiles(int sum1, int sum2, int sum3, int serial)
        public static bool ReadChecksumFiles(int sum1, int sum2, int sum3, int serial)
        {
            StreamReader sr = null;

            // Reads the file WriteChecksumtoFile writes. InitOM uses the result to choose between
            // a full reload (false) and only running the start macros (true).
            string Filename = clsVariablen.GetPathOM + "chk" + serial.ToString() + ".bew";

            int iSum1 = 0;
            int iSum2 = 0;
            int iSum3 = 0;

            try
            {
                if (File.Exists(Filename))
                {
                    sr = new StreamReader(Filename, System.Text.Encoding.GetEncoding(1252));

                    string line = string.Empty;
                    int i = 1;

                    while ((line = sr.ReadLine()) != null)
                    {
                       if(i == 1)
                       {
                           if (!int.TryParse(line.Trim(), out iSum1))
                           {
                               return false;
                           }
                       }
                       if (i == 2)
                       {
                           if (!int.TryParse(line.Trim(), out iSum2))
                           {
                               return false;
                           }
                       }
                       if (i == 3)
                       {
                           if (!int.TryParse(line.Trim(), out iSum3))
                           {
                               return false;
                           }
                       }
                       i++;
                    }

                    // Gives true only when all three stored values equal the arguments. A missing
                    // file or any exception gives false, and finally closes the reader on every
                    // path.
                    if (sum1 == iSum1 && sum2 == iSum2 && sum3 == iSum3) return true;
                    else
                        return false;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                if (sr != null) sr.Close();
            }
        }
        #endregion



        /// <summary>
        /// Crops a bitmap to its non-white content plus a 2-pixel margin. It then scales the crop
        /// so that it fits maxWidthCM × maxHeightCM in units of 39 pixels, never above
        /// scaleFactorBegrenzung, and returns a copy that is purely black and white.
        /// </summary>
        public static System.Drawing.Bitmap CropBitmap(Bitmap bmp, Double maxWidthCM, Double maxHeightCM, Double scaleFactorBegrenzung)
        {
            Point mincut = new Point();
            Point maxcut = new Point();

            Boolean mincutfound = false;
            Boolean maxcutfound = false;
            Boolean mincutfoundY = false;
            Boolean maxcutfoundY = false;

            //find the min cut
            for (int i = 0; i < bmp.Width; i++)
            {
                for (int j = 0; j < bmp.Height; j++)
                {
                    // Content is any pixel whose ARGB differs from Color.White, so off-white or
                    // transparent pixels count. The column scan stops at the first column
                    // containing one.
                    if (bmp.GetPixel(i, j).ToArgb() != Color.White.ToArgb())
                    {

                        mincut.X = i;
                        mincutfound = true;
                        break;
                    }
                }
                if (mincutfound)
                {
                    break;
                }
            }

            // The same scan by rows finds the top edge. The two loops below repeat both scans from
            // the right and the bottom to find the far edges.
            for (int i = 0; i < bmp.Height; i++)
            {
                for (int j = 0; j < bmp.Width; j++)
                {
                    if (bmp.GetPixel(j, i).ToArgb() != Color.White.ToArgb())
                    {

                        mincut.Y = i;
                        mincutfoundY = true;
                        break;
                    }
                }
                if (mincutfoundY)
                {
                    break;
                }
            }

            //'find the max cut
            for (int i = bmp.Width - 1; i >= 0; i--)
            {
                for (int j = 0; j < bmp.Height; j++)
                {
                    if (bmp.GetPixel(i, j).ToArgb() != Color.White.ToArgb())
                    {
                        maxcut.X = i;
                        maxcutfound = true;
                        break;
                    }
                }
                if (maxcutfound)
                {
                    break;
                }
            }

            for (int i = bmp.Height-1; i >= 0; i--)
            {
                for (int j = 0; j < bmp.Width; j++)
                {
                    if (bmp.GetPixel(j, i).ToArgb() != Color.White.ToArgb())
                    {
                        maxcut.Y = i;
                        maxcutfoundY = true;
                        break;
                    }
                }
                if (maxcutfoundY)
                {
                    break;
                }
            }

            //rand hinzufügen
            mincut.X = mincut.X - 2;
            mincut.Y = mincut.Y - 2;
            maxcut.X = maxcut.X + 2;
            maxcut.Y = maxcut.Y + 2;

            // Example: content in columns 10–20 of a 100-pixel-wide image gives mincut.X = 8 and
            // maxcut.X = 22, a crop width of 14. An all-white image leaves both cut points at 0,
            // so the crop becomes the 2×2 top-left corner.
            if (mincut.X < 0) mincut.X = 0;
            if (mincut.Y < 0) mincut.Y = 0;
            if (maxcut.X > bmp.Width) maxcut.X = bmp.Width;
            if (maxcut.Y > bmp.Height) maxcut.Y = bmp.Height;

            //'crop the bitmap
            Double width = maxcut.X - mincut.X;
            Double height = maxcut.Y - mincut.Y;
            
           if (width == 0) { Double temp = width; width = temp + 1; };
           if (height == 0) { Double temp = height; height = temp + 1; };

            Bitmap temp1 = bmp.Clone(new RectangleF(new PointF(mincut.X, mincut.Y), new SizeF((float)width, (float)height)), System.Drawing.Imaging.PixelFormat.Undefined);


            //' Bitmap resizen
            int Standardbreite = 39;

            double maxWidth = maxWidthCM;
            double maxHeight = maxHeightCM;

            double scaleFactorWidth = temp1.Width / (double)Standardbreite; //39
            double scaleFactorHeight = temp1.Height / (double)Standardbreite; //39

            // This equals min(maxWidth*39/w, maxHeight*39/h). For a 78×39 crop with both maxima at
            // 2 it is min(1, 2) = 1, which keeps 78×39; with scaleFactorBegrenzung 0.5 the result
            // is 39×19 after truncation.
            double scaleFactor = (maxWidth / scaleFactorWidth) <= (maxHeight / scaleFactorHeight) ? (maxWidth / scaleFactorWidth) : (maxHeight / scaleFactorHeight);

            if (scaleFactor > scaleFactorBegrenzung) scaleFactor = scaleFactorBegrenzung;

            double resizeWidth = (double)temp1.Width * scaleFactor;
            double resizeHeight = (double)temp1.Height * scaleFactor;
            //'Pixelanzahl ist für einen cm-Balken gedacht. 2. Parameter sagt wie viele Zeilen sind = 1cm
            double pixelInRealCM = resizeHeight / Standardbreite;

            // The (int) casts truncate, and a result below 1 pixel makes the Bitmap constructor
            // throw ArgumentException, which this method does not catch.
            Bitmap b = new Bitmap((int)resizeWidth, (int)resizeHeight);
            System.Drawing.Graphics g = Graphics.FromImage((System.Drawing.Image)b);

            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            g.DrawImage(temp1, 0, 0, (int)resizeWidth, (int)resizeHeight);
            g.Dispose();

            Bitmap c = new Bitmap(b.Width, b.Height);

            //schwarz weiß Weg 1
            for (int i = 0; i < b.Width; i++)
            {
                for (int j = 0; j < b.Height; j++)
                {

                    Color col = b.GetPixel(i, j);
                    // Each pixel of the scaled image becomes black when the mean of R, G and B is
                    // below 200, and white otherwise. For example, (180, 190, 200) has mean 190
                    // and becomes black. Alpha plays no part.
                    int wert = (col.R + col.B + col.G) / 3;

                    if (wert < 200)
                        c.SetPixel(i, j, Color.Black);
                    else
                        c.SetPixel(i, j, Color.White);

                }
            }
            return c;
        }

        
		#region Variablen

		/// <summary>
		/// Shared by SperreFile and CloseSperreFile across all callers. It is null until SperreFile
		/// has opened the file once.
		/// </summary>
		static System.IO.FileStream statFStream = null;
		
		#endregion



    }
}
