/*
 * Shows a function menu where each OMList entry becomes a touch field labelled with its second
 * field. Pressing a field sends a command chosen by the entry's first field. Touch ids start at 2,
 * so TouchButtonPressed maps a key code back to an entry index by subtracting 2. After ENDE is
 * pressed, bEndPressed makes the next CreateMask skip drawing once and reset the flag. Code
 * outside the class can set the same flag through EndPressed.
 */
using System;

namespace KassePelrivexGalvonia
{
    public class clsDboxFunktionen : KassePelrivexGalvonia.IGalvoniaState
    {
        private GalvoniaDevice _OD;
        /// <summary>
        /// Holds the 1-based ListIndex last passed to HandleDaten, and starts at 5.
        /// </summary>
        private int sformular = 5;
        /// <summary>
        /// The entry index computed from the last touch key; it is -1 until a button is pressed.
        /// </summary>
        private int zeileIndex = -1;

        /// <summary>
        /// When true, the next CreateMask skips redrawing; every CreateMask call resets it.
        /// </summary>
        private bool bEndPressed = false;

        #region IGalvoniaState Members

        public clsDboxFunktionen(GalvoniaDevice OD)
        {
            _OD = OD;
        }

        public bool EndPressed
        {
            set
            {
                bEndPressed = value;
            }
        }

        private void CreateFunktionenZeilen()
        {
            // The TouchStart flags are added together: normal fields get 128 + 32 = 160, and the
            // ENDE field gets 160 + 64 = 224.
            int NORMAL = 32; /* Normale Weiße Schrift  .. */
            int TOUCHEN = 128; /* Mit Touchsense        .. */
            int TOUCHDONE = 64; /* Ist die Message erledigt, nur bei Touchsense .. */
            int line = 0;
            int tspalte = 5;

            try
            {
                {
                    _OD.FrmOM.axOman.opendevice(_OD.Serial, 16);
                    _OD.FrmOM.axOman.CLS();
                    _OD.FrmOM.axOman.runmacro(57);
                    // The first field starts at position 3, 3, and each later entry moves down one
                    // line.
                    line = 3;
                    tspalte = 3;
                    _OD.FrmOM.axOman.Locate(tspalte, line);

                    // z starts at 1, so entry index 0 gets touch id 2; the third entry gets id 4,
                    // which TouchButtonPressed turns back into index 2.
                    int z = 1;

                    foreach (string Zeile in _OD.OMDaten.OMList)
                    {
                        string[] zeile = Zeile.Split('|');
                        //lege positiont fest
                        _OD.FrmOM.axOman.Locate(tspalte, line);
                        //das letzte Element, hier - Ende - eine grüne Taste (andere Farbe)
                        if (zeile[0].Trim() == "ENDE")
                        {
                            checked
                            {
                                _OD.FrmOM.axOman.TouchStart(1 + z, TOUCHEN + NORMAL + TOUCHDONE, 0, "");
                            }
                        }
                        else
                        {
                            checked
                            {
                                _OD.FrmOM.axOman.TouchStart(1 + z, TOUCHEN + NORMAL, 0, "");
                            }
                        }
                        _OD.FrmOM.axOman.inverson();
                        //schreib auf das Display den langen Text
                        _OD.FrmOM.axOman.printoem(zeile[1]);
                        _OD.FrmOM.axOman.inversoff();
                        line++;
                        z++;
                    }
                    // Touch input is enabled only after all fields are drawn.
                    _OD.FrmOM.axOman.TouchEnable();
                    _OD.FrmOM.axOman.getstring(255, 255, 0);
                }
            }
            catch (Exception ex)
            {
                WriteLog.OnLogFileEvent(new object(), new LogFileArgs(ex, "CreateFunktionenMaske", ex.Message, "clsDBoxFunktionen"));
            }

            finally
            {
                _OD.FrmOM.axOman.closedevice(_OD.Serial);
            }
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
            // _OD is replaced with the parameter because CreateFunktionenZeilen uses only _OD.
            _OD = OD;

            // After ENDE, one CreateMask call draws nothing and resets the flag; the next call
            // draws the menu again.
            if (!bEndPressed)
            {
                CreateFunktionenZeilen();
                bEndPressed = false;
            }
            else
                bEndPressed = false;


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
            // Key code 10 answers "OK" before any index lookup.
            if (OD.OMDaten.KeyCode == 10)//OK Taste
            {
                GalvoniaFilePCOM.WriteGalvoniaFile("OK", OD.WS);
                return;
            }
            // A key code below 2, or one past the end of OMList, throws on the list access.
            zeileIndex = OD.OMDaten.KeyCode - 2;
            string[] zeile = OD.OMDaten.OMList[zeileIndex].Split('|');
            // Codes are trimmed and uppercased, so "bonst " matches BONST. Most codes are sent
            // with a "T-" prefix, ENDE is sent as is, and unknown codes send nothing.
            switch (zeile[0].Trim().ToUpper())
            {
                case "BONST":
                    GalvoniaFilePCOM.WriteGalvoniaFile("T-BONST", OD.WS);
                    break;
                case "ZEIT":
                    GalvoniaFilePCOM.WriteGalvoniaFile("T-ZEIT", OD.WS);
                    break;
                case "PDRUCK":
                    GalvoniaFilePCOM.WriteGalvoniaFile("T-PDRUCK", OD.WS);
                    break;
                case "ENDE":
                    GalvoniaFilePCOM.WriteGalvoniaFile("ENDE", OD.WS);
                    bEndPressed = true;
                    break;
                 case "AR" :
                    GalvoniaFilePCOM.WriteGalvoniaFile("T-AR", OD.WS);
                    break;
                 case "BUSBON":
                    GalvoniaFilePCOM.WriteGalvoniaFile("T-BUSBON", OD.WS);
                    break;
                default:
                break;
            }
 
        }

        public void NumpadClosed(GalvoniaDevice OD)
        {
            WriteLog.WriteLogFile("NumpadClosed:" + OD.WS + " DboxFunkionen");
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Only records the list position here; nothing is sent to the device.
        /// </summary>
        public void HandleDaten(GalvoniaDevice OD)
        {
            sformular = OD.OMDaten.ListIndex + 1;

        }

        public IGalvoniaState ReturnState()
        {
            WriteLog.WriteLogFile("ReturnState: DboxFunktionen");
            throw new Exception("The method or operation is not implemented.");
        }

        public void TouchMenuCard(GalvoniaDevice OD)
        {
            WriteLog.WriteLogFile("TouchMenuCard:" + OD.WS + " DboxFunktionen");
            throw new Exception("The method or operation is not implemented.");
        }
        #endregion
    }
}
