/*
 * Drives a display device state with up to four touch buttons, where the third one either reports
 * a press or starts a chip card read. CreateMask draws buttons with touch codes 17 to 20 and
 * records in _useReader whether button three was drawn as a card button. TouchButtonPressed reads
 * that flag to choose between a BUTTON3 reply and one of three reader commands. Each reader
 * command opens the device, shows a status line and sends an escape sequence. HandleDaten sends
 * OD.OMDaten.Daten2 to the register as a CHIP reply when a reader is flagged, then clears it.
 */
using System;
using System.Text;
using System.Windows.Forms;



namespace KassePelrivexGalvonia
{
    public class clsDbox4Buttons : IGalvoniaState
    {
        private GalvoniaDevice _OD;
        /// <summary>
        /// Set by CreateMask and read by TouchButtonPressed for code 19. It becomes true only when
        /// button three is drawn with a CHIP label and a reader is flagged. It starts false and
        /// keeps its last value when CreateMask draws no third button.
        /// </summary>
        private bool _useReader = false;

        public clsDbox4Buttons(GalvoniaDevice OD)
        {
            _OD = OD;
        }

        public void PowerOn(GalvoniaDevice OD)
        {
            clsHelpFunc.InitOM(OD);
        }

        public void PowerOff(GalvoniaDevice OD)
        {
            WriteLog.WriteLogFile("POWER OFF", OD.GetState());
        }

        /// <summary>
        /// Turns a number into the single character that byte has in code page 850. The checked
        /// cast throws OverflowException for values outside 0 to 255, e.g. 256, instead of wrapping
        /// to 0.
        /// </summary>
        public string Conv(int isize)
        {
            byte bb = checked((byte)isize);

            return System.Text.Encoding.GetEncoding(850).GetString(new byte[] { bb });
        }

        /// <summary>
        /// Opens the device, resets input and touch, defines a 160 by 160 window titled Meldung and
        /// clears it. It then sets font attributes and fills four button slots at column 5, rows 2,
        /// 4, 6 and 8, each with the touch code that TouchButtonPressed checks. The finally always
        /// closes the device, and the catch logs.
        /// </summary>
        public void CreateMask(GalvoniaDevice OD)
        {

            int SizeX = 0;
            int SizeY = 0;
            int Cur = 0;
            int Blink = 0;
            int InvChar = 0;
            int ProzInvChar = 0;
            int Underline = 0;
            int Kerning = 0;
            int PropKerning = 0;
            int AbstProzKerning = 0;
            int LineSpace = 0;
            int CharSpace = 0;
            int XPosOut = 30;

            // Only Blink and Kerning are non-zero, so the sums passed to FontProp below come to 1
            // and 1.
            SizeX = 160;
            SizeY = 160;
            Cur = 14;
            Blink = 1;
            InvChar = 0;
            ProzInvChar = 0;
            Underline = 0;
            Kerning = 1;
            PropKerning = 0;
            AbstProzKerning = 0;
            LineSpace = 0;
            CharSpace = 0;

            int typewriter = 64;
            int column = 8;

            try
            {
                OD.FrmOM.axOman.opendevice(OD.Serial, 16);
                OD.FrmOM.axOman.SysMode(4);

                OD.FrmOM.axOman.flushkeyboard();

                OD.FrmOM.axOman.TouchReset();

                //Display anmelden
                OD.FrmOM.axOman.SysMode(4);

                // Window definieren
                OD.FrmOM.axOman.DefWindow(2, 0, 0, 160, 160);

                // Titel setzen
                OD.FrmOM.axOman.MsgWindow(0, (object)"Meldung");

                // Eingabe in die untere Zeile
                OD.FrmOM.axOman.getstringmode();

                // Displayinhalt löschen
                OD.FrmOM.axOman.CLS();

                int YPos = 10;
                int XPos = 0;

                // Textattribute setzen
                checked
                {
                    // The sums run in a checked block, so an overflow would throw into the catch;
                    // with the values above, the call is FontProp(1, 1, 4).
                    OD.FrmOM.axOman.FontProp(Blink + InvChar + ProzInvChar + Underline,
                                                 Kerning + PropKerning + AbstProzKerning + LineSpace + CharSpace, 4);
                }

                // First button: code 17, label OMList[0]. Every button's touch call passes column
                // + typewriter = 8 + 64 = 72 as its second argument.
                XPos = 5;
                YPos = 2;

                // start button druckpos
                OD.FrmOM.axOman.Locate(XPos, YPos);

                // Touch auf druckpos setzen
                OD.FrmOM.axOman.TouchStart(17, column + typewriter, 0, "");

                // schriftart druckpos wählen
                OD.FrmOM.axOman.selectfont(1);

                // zu druckender text + parameter mit übergeben
                OD.FrmOM.axOman.printoem(OD.OMDaten.OMList[0]);

                OD.FrmOM.axOman.TouchStop();

                // Second button: code 18, label OMList[1].
                YPos = 4;
                XPos = 5;

                // start button druckpos
                OD.FrmOM.axOman.Locate(XPos, YPos);

                // Touch auf druckpos setzen
                OD.FrmOM.axOman.TouchStart(18, column + typewriter, 0, "");

                // schriftart druckpos wählen
                OD.FrmOM.axOman.selectfont(1);

                // zu druckender text + parameter mit übergeben
                OD.FrmOM.axOman.printoem(OD.OMDaten.OMList[1]);

                OD.FrmOM.axOman.TouchStop();

                // Third slot: code 19, label OMList[2]. It is skipped when the label is blank
                // after trimming. A CHIP label, in any case, is drawn only if a Legic or ISO
                // reader is flagged, and then it sets _useReader. Any other label is drawn as a
                // plain button and clears _useReader.
                YPos = 6;
                XPos = 5;

                // Trim throws if OMList[2] is null, which ends the mask in the catch.
                if (!string.IsNullOrEmpty(OD.OMDaten.OMList[2].Trim()))
                {
                    if (OD.OMDaten.OMList[2].Trim().ToUpper() == "CHIP")
                    {
                        if (OD.OMDaten.LegicCardReader || OD.OMDaten.IsoCardReader)
                        {
                            OD.FrmOM.axOman.Locate(XPos, YPos);

                            // Touch auf druckpos setzen
                            OD.FrmOM.axOman.TouchStart(19, column + typewriter, 0, "");

                            // schriftart druckpos wählen
                            OD.FrmOM.axOman.selectfont(1);

                            // zu druckender text + parameter mit übergeben
                            OD.FrmOM.axOman.printoem(OD.OMDaten.OMList[2]);

                            OD.FrmOM.axOman.TouchStop();
                            _useReader = true;
                        }
                    }
                    else
                    {
                        OD.FrmOM.axOman.Locate(XPos, YPos);

                        // Touch auf druckpos setzen
                        OD.FrmOM.axOman.TouchStart(19, column + typewriter, 0, "");

                        // schriftart druckpos wählen
                        OD.FrmOM.axOman.selectfont(1);

                        // zu druckender text + parameter mit übergeben
                        OD.FrmOM.axOman.printoem(OD.OMDaten.OMList[2]);

                        OD.FrmOM.axOman.TouchStop();
                        _useReader = false;
                    }

                }

                // The fourth button is always drawn: code 20, label OMList[3]. OMList therefore
                // needs four entries even when the third slot stays empty; with fewer, the
                // indexing throws into the catch.
                YPos = 8;
                XPos = 5;

                // start button druckpos
                OD.FrmOM.axOman.Locate(XPos, YPos);

                // Touch auf druckpos setzen
                OD.FrmOM.axOman.TouchStart(20, column + typewriter, 0, "");

                // schriftart druckpos wählen
                OD.FrmOM.axOman.selectfont(1);

                // zu druckender text + parameter mit übergeben
                OD.FrmOM.axOman.printoem(OD.OMDaten.OMList[3]);

                OD.FrmOM.axOman.TouchStop();

                // Touch is enabled only after all button areas are defined, and getstring then
                // starts input.
                OD.FrmOM.axOman.TouchEnable();
                OD.FrmOM.axOman.getstring(255, 255, 0);

            }
            catch (Exception ex)
            {

                WriteLog.OnLogFileEvent(new object(), new LogFileArgs(ex, "CreateMask", ex.Message, "clsDbox2Buttons"));
            }
            finally
            {
                OD.FrmOM.axOman.closedevice(OD.Serial);
            }
        }
        public void KasseAnforderungMBOX(GalvoniaDevice OD)
        {
            GalvoniaFilePCOM.WriteGalvoniaFile(OD.OMDaten.MSGBoxDaten, OD.WS);
        }
        public void KasseAnforderungDBOX(GalvoniaDevice OD)
        {
            GalvoniaFilePCOM.WriteGalvoniaFile("OK", OD.WS);
        }

        public void KasseSetMBOX(GalvoniaDevice OD)
        {
            clsHelpFunc.ShowMessageBox(OD);
        }

        /// <summary>
        /// Codes 17, 18 and 20 write BUTTON1, BUTTON2 and BUTTON4. Code 19 writes BUTTON3 unless
        /// _useReader is set. Any other code writes nothing.
        /// </summary>
        public void TouchButtonPressed(GalvoniaDevice OD)
        {
            if (OD.OMDaten.KeyCode == 17)
            {
                // button1 drücken
                GalvoniaFilePCOM.WriteGalvoniaFile("BUTTON1", OD.WS);
            }
            if (OD.OMDaten.KeyCode == 18)
            {
                // button2 drücken
                GalvoniaFilePCOM.WriteGalvoniaFile("BUTTON2", OD.WS);
            }

            // With _useReader set, a Legic reader gets EnableLegicReaderFunc2 when
            // clsVariablen.readLegicDataSegment is true, otherwise EnableLegicReader. Without the
            // Legic flag, EnableLansavanReader runs. None of these branches writes a BUTTON3
            // reply.
            if (OD.OMDaten.KeyCode == 19)
            {
                // button3 drücken
                if (_useReader)
                {
                    if (OD.OMDaten.LegicCardReader)
                    {
                        if (clsVariablen.readLegicDataSegment)
                            EnableLegicReaderFunc2(OD);
                        else
                            EnableLegicReader(OD);
                    }
                    else
                        EnableLansavanReader(OD);

                }
                else
                    GalvoniaFilePCOM.WriteGalvoniaFile("BUTTON3", OD.WS);
            }
            if (OD.OMDaten.KeyCode == 20)
            {
                // button4 drücken
                GalvoniaFilePCOM.WriteGalvoniaFile("BUTTON4", OD.WS);
            }

        }

        public void NumpadClosed(GalvoniaDevice OD)
        {
            WriteLog.WriteLogFile("NumpadClosed:" + OD.WS + " Dbox2Buttons");
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Pads Daten2 to at least 15 characters and appends a bar, e.g. "12345" becomes "12345"
        /// plus ten spaces and "|"; longer values pass whole. The text goes out as a CHIP reply and
        /// Daten2 is then cleared. With neither reader flag set, nothing is written.
        /// </summary>
        public void HandleDaten(GalvoniaDevice OD)
        {
            if (OD.OMDaten.IsoCardReader)
            {
                string datenstring = OD.OMDaten.Daten2.PadRight(15) + "|";

                GalvoniaFilePCOM.WriteGalvoniaFile("CHIP", datenstring, OD.WS);

                OD.OMDaten.Daten2 = string.Empty;

            }
            if (OD.OMDaten.LegicCardReader)
            {
                string datenstring = OD.OMDaten.Daten2.PadRight(15) + "|";

                GalvoniaFilePCOM.WriteGalvoniaFile("CHIP", datenstring, OD.WS);

                OD.OMDaten.Daten2 = string.Empty;

            }

        }

        public IGalvoniaState ReturnState()
        {
            return this;
        }

        public void TouchMenuCard(GalvoniaDevice OD)
        {
            WriteLog.WriteLogFile("TouchMenuCard:" + OD.WS + " Dbox2Buttons");
            throw new Exception("The method or operation is not implemented.");
        }


        /// <summary>
        /// Shows a status line at column 3, row 4, then sends five bytes in order: esc,
        /// read_track_cmd, track_nr twice, check_result. Encoding.Default turns the bytes into the
        /// string that SendSequence takes. Any failure is swallowed without a log, and the finally
        /// closes the device.
        /// </summary>
        private void EnableLansavanReader(GalvoniaDevice OD)
        {
            byte esc = 27; // esc
            byte read_track_cmd = 183; // read track cmd
            byte track_nr = 1;  // track 1
            byte check_result = 138;  // check result

            try
            {
                OD.FrmOM.axOman.opendevice(OD.Serial, 16);
                OD.FrmOM.axOman.CLS();
                OD.FrmOM.axOman.Locate(3, 4);
                OD.FrmOM.axOman.printoem("Chip wird gelesen");

                OD.FrmOM.axOman.SendSequence(System.Text.Encoding.Default.GetString(new[] { esc, read_track_cmd, track_nr, track_nr, check_result }));
            }
            catch
            {
                // do nothing
            }
            finally
            {
                OD.FrmOM.axOman.closedevice(OD.Serial);

            }

        }

        /// <summary>
        /// Follows the same pattern as EnableLansavanReader with its own status text. The five
        /// bytes are esc, legic_read_cmd, legic_access twice and check_result.
        /// </summary>
        private void EnableLegicReader(GalvoniaDevice OD)
        {
            byte esc = 27; // esc
            byte legic_read_cmd = 182; // read track cmd

            byte check_result = 128;  // check result
            byte legic_access = 1;  // track 1

            try
            {
                OD.FrmOM.axOman.opendevice(OD.Serial, 16);
                OD.FrmOM.axOman.CLS();
                OD.FrmOM.axOman.Locate(3, 4);
                OD.FrmOM.axOman.printoem("Legic wird gelesen");

                OD.FrmOM.axOman.SendSequence(System.Text.Encoding.Default.GetString(new[] { esc, legic_read_cmd, legic_access, legic_access, check_result }));
            }
            catch
            {
                // do nothing
            }
            finally
            {
                OD.FrmOM.axOman.closedevice(OD.Serial);

            }

        }
        /// <summary>
        /// Differs from EnableLegicReader only in its status text and its third byte,
        /// legic_read_serial_function, which is sent before legic_access and check_result.
        /// </summary>
        private void EnableLegicReaderFunc2(GalvoniaDevice OD)
        {
            byte esc = 27; // esc
            byte legic_read_cmd = 182; // read track cmd
            byte legic_read_serial_function = 2;
            byte check_result = 128;  // check result
            byte legic_access = 1;  // track 1

            try
            {
                OD.FrmOM.axOman.opendevice(OD.Serial, 16);
                OD.FrmOM.axOman.CLS();
                OD.FrmOM.axOman.Locate(3, 4);
                OD.FrmOM.axOman.printoem("Legic Seriennummer wird gelesen");
                OD.FrmOM.axOman.SendSequence(System.Text.Encoding.Default.GetString(new[] { esc, legic_read_cmd, legic_read_serial_function, legic_access, check_result }));
            }
            catch
            {
                // do nothing
            }
            finally
            {
                OD.FrmOM.axOman.closedevice(OD.Serial);

            }

        }

        /// <summary>
        /// Builds a longer command: twelve header bytes, then the text in OD.OMDaten.Daten2
        /// appended as it is, then five trailer bytes. Unlike the other reader methods, a failure
        /// here is logged with its message.
        /// </summary>
        private void EnableLegicReaderReadDataSegment(GalvoniaDevice OD)
        {
            byte esc = 27; // esc
            byte legic_read_cmd = 182; // read track cmd
            byte legic_read_dataseg_function = 3;
            byte check_result = 15;  // check result
            // The second assignment wins, so 18 is the check_result byte that is sent.
            check_result = 18; // check result

            byte ind_low = 30;
            byte ind_high = 0;

            byte count_low = 0;
            byte count_high = 0;

            byte offset_low = 0;
            byte offset_high = 0;

            byte sam = 0;
            byte control = 2;

            byte anzBytes_low = 10;
            byte anzBytes_high = 0;

            byte key_flag = 0;

            byte legic_access = 1;  // track 1
            byte legic_change = 64;

            byte uuid_code = 0;

            byte legic_function = 0;

            try
            {

                OD.FrmOM.axOman.opendevice(OD.Serial, 16);
                OD.FrmOM.axOman.CLS();
                OD.FrmOM.axOman.Locate(3, 4);
                OD.FrmOM.axOman.printoem("Legic Data wird ausgelesen");

                // Header order: esc, legic_read_cmd, legic_read_dataseg_function, check_result,
                // ind_low, ind_high, count_low, count_high, offset_low, offset_high, control,
                // anzBytes_low.
                string sequenze = Encoding.Default.GetString(new[] { esc, legic_read_cmd, legic_read_dataseg_function, check_result, ind_low, ind_high, count_low, count_high, offset_low, offset_high, control, anzBytes_low });

                sequenze += OD.OMDaten.Daten2;

                // Trailer order: legic_access, legic_change, key_flag, uuid_code, legic_function.
                sequenze += Encoding.Default.GetString(new[] { legic_access, legic_change, key_flag, uuid_code, legic_function });

                OD.FrmOM.axOman.SendSequence(sequenze);

            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile(ex.Message);
            }
            finally
            {
                OD.FrmOM.axOman.closedevice(OD.Serial);

            }
        }


    }
}
