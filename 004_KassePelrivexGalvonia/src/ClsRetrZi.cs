/*
 * Lets the user type a number on the touch device or read it from a chip card, and sends the
 * result back under the workstation id. CreateMask and HandleDaten draw the input screen with
 * device macros. They add a CHIP button when a card reader is configured and ShowButtonChipRetr is
 * set. TouchButtonPressed collects digit keys in retr across calls. It sends the digits on key 17,
 * clears them on cancel, or starts a card read on key 25. The card data later reach HandleDaten in
 * OMDaten.Daten2 and are sent with a CHIP prefix. A Daten value of LEGICDATASEG instead sends a
 * data segment read request.
 */
using System;
using System.Text;

namespace KassePelrivexGalvonia
{
    public class clsRetrZi : KassePelrivexGalvonia.IGalvoniaState
    {
        private GalvoniaDevice _OD;
        /// <summary>
        /// Holds the typed digits between TouchButtonPressed calls. It is cleared after every send,
        /// cancel or card read start, and HandleDaten also uses it to build its reply.
        /// </summary>
        private string retr = string.Empty;
        public clsRetrZi(GalvoniaDevice OD)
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

        public void CreateMask(GalvoniaDevice OD)
        {
            int buttonLine = 0;
            try
            {
                {
                    // Device calls go through the stored _OD while the serial handle comes from
                    // the parameter, so both must refer to the same device.
                    _OD.FrmOM.axOman.opendevice(OD.Serial, 16);
                    _OD.FrmOM.axOman.flushkeyboard();
                    _OD.FrmOM.axOman.runmacro(104);
                    _OD.FrmOM.axOman.runmacro(55);
                    // The CHIP button is placed at vertical position 124 (104 + 20).
                    buttonLine = 104;
                    if ((_OD.OMDaten.IsoCardReader || _OD.OMDaten.LegicCardReader) && _OD.OMDaten.ShowButtonChipRetr)
                    {
                        _OD.FrmOM.axOman.graphiclocate(0, buttonLine + 20);
                        // The 25 passed here matches the key code that TouchButtonPressed treats
                        // as a card read request.
                        _OD.FrmOM.axOman.TouchButton(3, 25, 64, 0, "", "CHIP");
                    }
                    _OD.FrmOM.axOman.runmacro(82);
         
                }
            }
            catch
            {
            }
            finally
            {
                // Reading input and closing the device sit in finally, so both run even when
                // drawing the screen threw and the error was swallowed.
                _OD.FrmOM.axOman.getstring(255, 255, 8);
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

        public void TouchButtonPressed(GalvoniaDevice OD)
        {
            char zeichen;
            // Only codes 48 to 57, the ASCII digits, are appended; for example, code 53 appends
            // "5".
            zeichen = Convert.ToChar(OD.OMDaten.KeyCode);
            if ((OD.OMDaten.KeyCode >= 48) && (OD.OMDaten.KeyCode <= 57))
            {
                retr = retr + zeichen.ToString();
            }
            
            // The collected digits are sent with a leading "+" and padded on the right to six
            // characters, so "12" goes out as "+12   ". Longer input is not cut.
            if (OD.OMDaten.KeyCode == 17)
            {
                if (!retr.Contains("+")) retr = "+" + retr;
                GalvoniaFilePCOM.WriteGalvoniaFile(retr.PadRight(6), OD.WS);                
                retr = string.Empty;
            }
            if (OD.OMDaten.KeyCode == 24) //cancel
            {
                GalvoniaFilePCOM.WriteGalvoniaFile("C", OD.WS);
                retr = string.Empty;
            }

            // Typed digits are dropped. A Legic reader gets the serial number request when
            // readLegicDataSegment is set and the plain request otherwise. Any other configuration
            // uses EnableLansavanReader.
            if (OD.OMDaten.KeyCode == 25)
            {
                retr = string.Empty;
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
        }

        public void NumpadClosed(GalvoniaDevice OD)
        {
            WriteLog.WriteLogFile("NumpadClosed:" + OD.WS + " RetrZi");
            throw new Exception("The method or operation is not implemented.");
        }

        public void HandleDaten(GalvoniaDevice OD)
        {
            OD.OMDaten.BonierMenge = string.Empty;



            // The LEGICDATASEG marker makes this call send a data segment request built from
            // Daten2. Daten is cleared so the next call does not repeat the request.
            if (OD.OMDaten.Daten == "LEGICDATASEG")
            {
                EnableLegicReaderReadDataSegment(OD);
                OD.OMDaten.Daten = string.Empty;
                return;
            }
            // With no card data in Daten2, the input screen is drawn again and input is read
            // again, but nothing is sent.
            if (OD.OMDaten.Daten2 == string.Empty)
            {
                try
                {
                    {
                        _OD.FrmOM.axOman.opendevice(OD.Serial, 16);
                        _OD.FrmOM.axOman.runmacro(55);
                        int buttonLine = 104;
                        if ((_OD.OMDaten.IsoCardReader || _OD.OMDaten.LegicCardReader) && _OD.OMDaten.ShowButtonChipRetr)
                        {
                            _OD.FrmOM.axOman.graphiclocate(0, buttonLine + 20);
                            _OD.FrmOM.axOman.TouchButton(3, 25, 64, 0, "", "CHIP");
                        }
                        _OD.FrmOM.axOman.runmacro(82);
                        _OD.FrmOM.axOman.getstring(255, 255, 20);
                    }
                }
                catch
                {
                }
                finally
                {
                    OD.FrmOM.axOman.closedevice(OD.Serial);
                }
                return;
            }
            // When both reader flags are set, the ISO branch wins and Daten2 is sent unchanged
            // after "CHIP  |". Clearing Daten2 makes a later call without new data redraw the
            // screen instead of sending the same card again.
            if (OD.OMDaten.IsoCardReader)
            {
                retr = "CHIP  |" + OD.OMDaten.Daten2;
                GalvoniaFilePCOM.WriteGalvoniaFile(retr, OD.WS);
                retr = string.Empty;
                OD.OMDaten.Daten2 = string.Empty;
            }
            else if (OD.OMDaten.LegicCardReader)
            {
                // Legic data is expected as a decimal integer; parsing drops leading zeros, e.g. "000123"
                // is sent as "CHIP  |123". Data that does not parse is passed through as received.
                int retr2;
                retr = "CHIP  |" + (Int32.TryParse(OD.OMDaten.Daten2, out retr2) ? retr2.ToString() : OD.OMDaten.Daten2);
                GalvoniaFilePCOM.WriteGalvoniaFile(retr, OD.WS);
                retr = string.Empty;
                OD.OMDaten.Daten2 = string.Empty;
            }
        }

        /// <summary>
        /// Shows a read message and sends a fixed five-byte escape sequence to the card reader. The
        /// card data come back later through HandleDaten. Errors are swallowed, and the device is
        /// closed in finally.
        /// </summary>
        private void EnableLansavanReader(GalvoniaDevice OD)
        {
            Byte _esc = 27;
            Byte _bb = 183;
            Byte _lc = 1;
            Byte _track = 138;            //ohne kommandoquittung: 10001010
            try
            {
                OD.FrmOM.axOman.opendevice(OD.Serial, 16);
                OD.FrmOM.axOman.CLS();
                OD.FrmOM.axOman.Locate(3, 4);
                OD.FrmOM.axOman.printoem("Chip wird gelesen");
                OD.FrmOM.axOman.SendSequence((System.Text.Encoding.Default.GetString(new byte[] { _esc, _bb, _lc, _lc, _track })));
            }
            catch
            {
            }
            finally
            {
                OD.FrmOM.axOman.closedevice(OD.Serial);
            }
        }
        /// <summary>
        /// Works like EnableLansavanReader with its own byte sequence and message. It differs from
        /// EnableLegicReaderFunc2 only in the third byte and the message text.
        /// </summary>
        private void EnableLegicReader(GalvoniaDevice OD)
        {
            //esc, b6, 01, 01 | 10000000
            Byte _esc = 27;
            Byte _bb = 182;
            Byte _lc = 1;
            Byte _msg = 1;
            Byte _mifare_with_ack = 128;
            try
            {

                OD.FrmOM.axOman.opendevice(OD.Serial, 16);
                OD.FrmOM.axOman.CLS();
                OD.FrmOM.axOman.Locate(3, 4);
                OD.FrmOM.axOman.printoem("Legic wird gelesen");
                OD.FrmOM.axOman.SendSequence((System.Text.Encoding.Default.GetString(new byte[] { _esc, _bb, _lc, _msg, _mifare_with_ack })));
            }
            catch
            {
            }
            finally
            {
                OD.FrmOM.axOman.closedevice(OD.Serial);
            }
        }
        private void EnableLegicReaderFunc2(GalvoniaDevice OD)
        {
            //esc, b6, 02, 01 | 10000000
            Byte _esc = 27;
            Byte _bb = 182;
            Byte _lc = 2;
            Byte _msg = 1;
            Byte _mifare_with_ack = 128;
            try
            {

                OD.FrmOM.axOman.opendevice(OD.Serial, 16);
                OD.FrmOM.axOman.CLS();
                OD.FrmOM.axOman.Locate(3, 4);
                OD.FrmOM.axOman.printoem("Legic Seriennummer wird gelesen");
                OD.FrmOM.axOman.SendSequence((System.Text.Encoding.Default.GetString(new byte[] { _esc, _bb, _lc, _msg, _mifare_with_ack })));
            }
            catch
            {
            }
            finally
            {
                OD.FrmOM.axOman.closedevice(OD.Serial);
            }
        }

        /// <summary>
        /// Builds a longer request: five header bytes, the seven Data bytes, Daten2 as received,
        /// then the five Trailer bytes. Unlike the other reader methods, it logs the exception
        /// message.
        /// </summary>
        private void EnableLegicReaderReadDataSegment(GalvoniaDevice OD)
        {
            Byte _esc = 27;
            Byte _bb = 182;

            Byte _lc1 = 3;
            Byte _lc2 = 18;
            Byte _lc2_3 = 30;


            Byte[] Data =
        					{				
        						0,	//Data[00]	DLSfreestart (first free segment)
        						0,	//Data[01]	DLSfreestart (first free segment)
        						0,	//Data[02]	DLSfreestart (first free segment)
        						0,	//Data[03]	DLSfreestart (first free segment)
        						0,	//Data[04]	DLSfreestart (first free segment)
        						2,	//Data[05]	Command: Call Token Control
        						10	//Data[06]	Command: read Segment 
        					};

            Byte[] Trailer = { 1, 64, 0, 0, 0 };

            try
            {
                OD.FrmOM.axOman.opendevice(OD.Serial, 16);
                OD.FrmOM.axOman.CLS();
                OD.FrmOM.axOman.Locate(3, 4);
                OD.FrmOM.axOman.printoem("Legic Data wird ausgelesen");
                string sData = System.Text.Encoding.Default.GetString(new byte[] { _esc, _bb, _lc1, _lc2, _lc2_3 });
                sData += System.Text.Encoding.Default.GetString(Data);
                // Daten2 is inserted between the data block and the trailer without any conversion
                // or length check.
                sData += OD.OMDaten.Daten2;
                sData += System.Text.Encoding.Default.GetString(Trailer);
                OD.FrmOM.axOman.SendSequence(sData);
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

        /// <summary>
        /// Returning this keeps retr, so digits typed before a state query are not lost.
        /// </summary>
        public IGalvoniaState ReturnState()
        {
            return this;
        }

        public void TouchMenuCard(GalvoniaDevice OD)
        {
            WriteLog.WriteLogFile("TouchMenuCard:" + OD.WS + " clsRetrZi");
            throw new Exception("The method or operation is not implemented.");
        }
    }
}
