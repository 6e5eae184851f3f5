/*
 * Drives the screen listing the entries of OMZaList as touch buttons and turns operator input into
 * records written through GalvoniaFilePCOM for the workstation in OD.WS. CreateMask shows either
 * an editable FW amount (Daten "FW") or one button per entry, with entries whose code contains
 * "ZM" grouped into a list file "ZMZM". TouchButtonPressed and ListZAPressed map a pressed button
 * or list row back to its stored record and write "code|type|formular|mwst"; for CHIP entries the
 * record is held until TouchMenuCard adds card data. HandleDaten dispatches host commands and list
 * choices that set the mwst and formular fields. getStringCounter counts pending getstring calls
 * so input is restarted only when none is outstanding.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Collections;

namespace KassePelrivexGalvonia
{
    
    public class clsRechnungsDruck : IGalvoniaState
    {
        private GalvoniaDevice _OD;
        /// <summary>
        /// Formular number picked from a list as ListIndex + 1; the default 5 is written as "0". It
        /// is only used while sform is true, and CreateRechnungsZeilen restores both.
        /// </summary>
        private int sformular = 5;
        /// <summary>
        /// Choice from the MWST list as ListIndex + 1. Only the value 1 with bmwst set yields "1"
        /// in the record; anything else gives "0".
        /// </summary>
        private int smwst = 0;
        private bool bmwst = false;
        private bool sform = false;

        private int zeileIndex = -1;
        /// <summary>
        /// True while the FW amount is being edited; TouchButtonPressed then treats keys as amount
        /// characters instead of button codes.
        /// </summary>
        private bool bFw = false;
        /// <summary>
        /// Prefilled amount text returned by CreateFremdwaehrung, used when the operator confirms
        /// without typing.
        /// </summary>
        private string sBetrag = string.Empty;
        /// <summary>
        /// Characters typed for the FW amount, cleared after each confirmation.
        /// </summary>
        private string betrag = string.Empty;
        /// <summary>
        /// Record for a CHIP entry, kept from the button press until TouchMenuCard appends the card
        /// data.
        /// </summary>
        private string chipZahlungssatz = string.Empty;

        /// <summary>
        /// Set once the ZMZM list file is built; CreateRechnungsZeilen clears it when OMZaList no
        /// longer matches vglList.
        /// </summary>
        private bool isZmListisCreated = false;

        /// <summary>
        /// Maps button index to its raw record. Buttons get key code index + 1, so key code k reads
        /// entry k - 1.
        /// </summary>
        private Hashtable hashZa = null;
        /// <summary>
        /// Maps list position (from 0) to the ZM record shown on that row of the ZMZM list, looked
        /// up by ListIndex in ListZAPressed.
        /// </summary>
        private Hashtable hashZaList = null;
        private string gutscheincode = string.Empty;
        private bool bGutschein = false;
        /// <summary>
        /// Copy of OMZaList as it was when the list file was last built, compared entry by entry to
        /// detect changes.
        /// </summary>
        private List<string> vglList = null;

        /// <summary>
        /// Incremented when input is started and decremented in TouchButtonPressed and HandleDaten;
        /// HandleDaten restarts input only when it is zero.
        /// </summary>
        private int getStringCounter = 0;

        public clsRechnungsDruck(GalvoniaDevice OD)
        {
            _OD = OD;
        }

        /// <summary>
        /// Must run while the device is open and after hashZaList is recreated, as
        /// CreateRechnungsZeilen does. Every record is copied into vglList, but only records whose
        /// first field contains "ZM" get a list row showing field 3. Those containing "ZM1" are
        /// left out, which by Contains also covers codes such as "ZM12".
        /// </summary>
        private void CreateRechnungsList()
        {
            int index = 0;
            _OD.FrmOM.axOman.ListfileOpen("ZMZM");
            _OD.FrmOM.axOman.SetListType(1, 0, 0,1);
            // A carriage return ends each list line, here and for every entry below.
            _OD.FrmOM.axOman.printoem("Zahlungsarten" + Convert.ToChar(13).ToString());
            
            vglList = new List<string>(); 
            // gelesene Liste auffüllen
            foreach (string str in _OD.OMDaten.OMZaList)
            {
                string[] strListe = str.Split('|');
                vglList.Add(str);
                if (strListe[0].Contains("ZM") == true)
                {
                    if (strListe[0].Contains("ZM1") == true)
                        continue;
                    _OD.FrmOM.axOman.SetEntryType(1,0,0,0);
                    _OD.FrmOM.axOman.printoem(strListe[3].Trim() + Convert.ToChar(13).ToString());
                    // index counts only rows actually shown, so a ListIndex of 0 names the first
                    // listed ZM record.
                    hashZaList.Add(index,str);
                    index++;
                }
            }

            _OD.FrmOM.axOman.ListfileClose();
        }


        private void CreateRechnungsZeilen(GalvoniaDevice OD)
        {
            try
            {
                // Each redraw resets the mwst and formular choices to their defaults before any
                // button is drawn.
                bmwst = false;
                smwst = 0;
                sformular = 5;
                sform = false;

                bool isZmCreated = false;

                int yZeile = 0;
                int yOffset = 5;
                int i;
                // If the stored list differs from the current one in length or content, the list
                // file must be rebuilt.
                if (vglList != null)
                {
                    if (vglList.Count == OD.OMDaten.OMZaList.Count)
                    {
                        for (i = 0; i < OD.OMDaten.OMZaList.Count; i++)
                        {
                            if (vglList[i].ToString() != OD.OMDaten.OMZaList[i].ToString())
                            {
                                isZmListisCreated = false;
                                break;
                            }
                        }
                    }
                    else
                        isZmListisCreated = false;                   
                }
                   
                // The list file is rebuilt inside the open device session, before the screen
                // macros run.
                OD.FrmOM.axOman.opendevice(OD.Serial, 16);
                if (isZmListisCreated == false)
                {
                    hashZaList = new Hashtable();
                    CreateRechnungsList();
                    isZmListisCreated = true;
                }
                OD.FrmOM.axOman.flushkeyboard();
                OD.FrmOM.axOman.runmacro(75);
                OD.FrmOM.axOman.runmacro(53);
                OD.FrmOM.axOman.runmacro(78);
                OD.FrmOM.axOman.printoem(OD.OMDaten.SuTisch);

                // Both branches start the buttons at row 3.
                if (clsVariablen.schweiz == true)
                    yZeile = 3;
                else
                    yZeile = 3;

                yOffset = 0;
                OD.FrmOM.axOman.Locate(yOffset, yZeile);
                i = 1;               
                
                foreach (string str in _OD.OMDaten.OMZaList)
                {
                    string[] strListe = str.Split('|');
                    
                    // CHIP buttons go to a fixed spot at column 18, row 2 and do not advance
                    // yZeile, but they still use up an index.
                    if (strListe[0].Trim() == "CHIP")
                    {
                        OD.FrmOM.axOman.Locate(18, 2);
                        OD.FrmOM.axOman.TouchButton(3, i + 1, 64, 0, "", OD.FrmOM.axOman.convertoem(strListe[3].Trim()));
                        hashZa.Add(i, str);
                        OD.FrmOM.axOman.Locate(yOffset, yZeile);
                        i++;
                    }
                    else
                    {
                        // i is 1 here only if no CHIP entry came first. A leading CHIP entry moves
                        // i past 1, so no button gets the asterisk layout.
                        if (i == 1)
                        {
                            // A field 4 of "1" on that entry adds an extra button with code 0
                            // named "MWST" next to the first entry's button.
                            if (strListe.Length > 4)
                            {
                                if (strListe[4].Trim() == "1")
                                    _OD.FrmOM.axOman.TouchButton(3, 0, 4, 0, "MWST", "MW-RE");
                            }
                            // Entries whose type field contains "ZI" get single asterisks from
                            // column 7; others get triple asterisks from column 10.
                            if (strListe[1].Trim().Contains("ZI"))
                            {
                                OD.FrmOM.axOman.Locate(7, yZeile);
                                OD.FrmOM.axOman.TouchButton(3, i + 1, 64, 0, "", "*" + OD.FrmOM.axOman.convertoem(strListe[3].Trim()) + "*");
                            }
                            else
                            {
                                OD.FrmOM.axOman.Locate(10, yZeile);
                                OD.FrmOM.axOman.TouchButton(3, i + 1, 64, 0, "", "***" + OD.FrmOM.axOman.convertoem(strListe[3].Trim()) + "***");
                            }
                            hashZa.Add(i, str);
                            OD.FrmOM.axOman.selectfont(0);
                        }
                        else
                        {
                            // The first ZM record draws a single button named "ZMZM" that opens
                            // the list file; it uses up an index without a hashZa entry, and later
                            // ZM records skip both counters. Example: [BA, KR, ZM1, ZM2, EC] gives
                            // BA index 1 code 2, KR index 2 code 3, the list button at index 3,
                            // and EC index 4 code 5, so key 5 selects EC.
                            if ((strListe[0].Trim().Contains("ZM")) && (isZmCreated == false))
                            {
                                _OD.FrmOM.axOman.TouchButton(3, 0, 68, 0, "ZMZM", "DIV. ZAHLUNGSARTEN");
                                isZmCreated = true;
                            }
                            else
                            {
                                if (strListe[0].Trim().Contains("ZM") == false)
                                {
                                    OD.FrmOM.axOman.TouchButton(3, i + 1, 64, 0, "", OD.FrmOM.axOman.convertoem(strListe[3].Trim()));
                                    hashZa.Add(i, str);
                                }
                                else
                                    continue;                                
                            }
                        }
                        yZeile++;
                        i++;
                        OD.FrmOM.axOman.Locate(yOffset, yZeile);
                    }
                }
                
                OD.FrmOM.axOman.TouchEnable();
                OD.FrmOM.axOman.getstring(255, 255, 0);

                // One more pending getstring, answered later by TouchButtonPressed or HandleDaten.
                getStringCounter++;
            }
            catch (Exception ex)
            {
                // Errors are logged, and the device is still closed in finally.
                WriteLog.WriteLogFile(ex.Message);
            }
            finally
            {
                OD.FrmOM.axOman.closedevice(OD.Serial);
            }
        }
        
        #region IGalvoniaState Member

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
            // A new mask starts with no pending input.
            getStringCounter = 0;
            if (OD.OMDaten.Daten == "FW")
            {
                clsHelpFunc ch = new clsHelpFunc(OD);
                // hashZa is kept from the previous mask on this path; only the button path
                // recreates it.
                sBetrag = CreateFremdwaehrung(OD);
                bFw = true;
            }
            else
            {
                hashZa = new Hashtable();
                bFw = false;
                CreateRechnungsZeilen(OD);
            }
        }

        /// <summary>
        /// Daten2 is "sign|amount in hundredths". Prefills the edit field with the rounded amount
        /// and its sign and returns that text, for example "-|1999" shows as -19.99. On a parse
        /// failure it logs and returns "0".
        /// </summary>
        private string CreateFremdwaehrung(GalvoniaDevice OD)
        {
            
            int CurrStartx = 22;
            double fCurrAmount = 0;
            int CurrDigits = 0;

            CurrDigits = 160;

            try
            {
                // CurrDigits / 8 is 20, so the start column 22 is clamped to 20, and graphiclocate
                // gets x = 5 + (160 - 160) + 3 = 8, y = 2.
                if (CurrStartx >= (CurrDigits / 8))
                    CurrStartx = CurrDigits / 8;

                _OD.FrmOM.axOman.opendevice(_OD.Serial, 16);
                _OD.FrmOM.axOman.runmacro(73);

                

                _OD.FrmOM.axOman.graphiclocate(((5 + (CurrDigits - (CurrStartx * 8))) + 3), 2);

                _OD.FrmOM.axOman.TouchEnable();
                _OD.FrmOM.axOman.printoem("RE-BETRAG:  ");


                string[] currencyAmount = _OD.OMDaten.Daten2.Split('|');
                string sign = currencyAmount[0];
                string sCurr = currencyAmount[1];

                fCurrAmount = System.Math.Round(((double.Parse(currencyAmount[1].Trim()) / 100)), 2);
                string sAmount;

                // Only a "-" sign is shown; any other first field gives an unsigned amount.
                if (sign == "-")
                    sAmount = sign + fCurrAmount.ToString();
                else
                    sAmount = fCurrAmount.ToString();

                _OD.FrmOM.axOman.editstring(255, 255, 15, sAmount);

                return sAmount;
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile(ex.Message);
                return fCurrAmount.ToString();
            }
            finally
            {
                _OD.FrmOM.axOman.closedevice(_OD.Serial);
            }
        }


        public void KasseAnforderungMBOX(GalvoniaDevice OD)
        {
            // Passes the message box data through unchanged.
            GalvoniaFilePCOM.WriteGalvoniaFile(OD.OMDaten.MSGBoxDaten, OD.WS);
        }

        /// <summary>
        /// Answers a dialog request with "OK".
        /// </summary>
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
            // Each touch answers one pending getstring.
            getStringCounter--;
            if (bFw == true)
            {
                char c = Convert.ToChar(OD.OMDaten.KeyCode);

                // Key codes 44 to 57 are appended as their characters: ',' '-' '.' '/' and the
                // digits 0 to 9.
                if ((OD.OMDaten.KeyCode >= 44) && (OD.OMDaten.KeyCode <= 57))
                {
                    betrag += c.ToString();
                }


                // Key 17 confirms the amount. An empty entry falls back to sBetrag, and with
                // clsVariablen.schweiz set, commas become dots. The value is then parsed with the
                // current culture, scaled to hundredths and sent as a sign and seven digits.
                // Example: "-19.99" gives -1999 and writes "-|0001999".
                if (OD.OMDaten.KeyCode == 17)
                {
                    string oTax = string.Empty;
                    int totalAmount;

                    string sign = "+";

                    if (betrag == string.Empty)
                        betrag = sBetrag;

                    if (clsVariablen.schweiz == true)
                        betrag = betrag.Replace(',', '.');

                    // 19.99 * 100 is slightly below 1999 as a double; rounding to two places first
                    // makes the cast yield 1999 rather than 1998.
                    totalAmount = (int)System.Math.Round((double.Parse(betrag) * 100), 2);

                    bFw = false;

                    if (betrag.Contains("-"))
                    {
                        sign = "-";
                    }

                    oTax += sign + "|" + string.Format("{0:D7}", System.Math.Abs(totalAmount));
                    GalvoniaFilePCOM.WriteGalvoniaFile(oTax, OD.WS);
                    betrag = string.Empty;
                }
            }
            else
            {
                // Gutschein mode, set by SHOW-GUTSCHEIN in HandleDaten, collects key codes as
                // characters. 17 sends "OK" with the upper-cased code and a trailing "|", 18 sends
                // "C", codes 30 to 90 are appended, and anything else is ignored.
                if ((bGutschein == true))
                {
                    if (OD.OMDaten.KeyCode == 17)
                    {
                        bGutschein = false;
                        GalvoniaFilePCOM.WriteGalvoniaFile("OK", gutscheincode.ToUpper() + "|", OD.WS);
                    }

                    else if (OD.OMDaten.KeyCode == 18)
                    {
                        bGutschein = false;
                        GalvoniaFilePCOM.WriteGalvoniaFile("C", OD.WS);
                    }

                    else if ((OD.OMDaten.KeyCode >= 30) && (OD.OMDaten.KeyCode <= 90))
                    {
                        gutscheincode += Convert.ToChar(OD.OMDaten.KeyCode);
                    }
                }
                else if (OD.OMDaten.KeyCode == 24)
                {
                    // Key 24 shows the ShowFax screen; key 25 answers "OK".
                    ShowFax();
                }
                else if (OD.OMDaten.KeyCode == 25)
                {
                    GalvoniaFilePCOM.WriteGalvoniaFile("OK", OD.WS);
                }
                else
                {
                    string zm = string.Empty;
                    string za = string.Empty;
                    string formular = string.Empty;
                    string ws = string.Empty;
                    string mwst = string.Empty;

                    if (OD.OMDaten.KeyCode == 31)
                    {
                        // Key 31 writes "C" instead of a record.
                        GalvoniaFilePCOM.WriteGalvoniaFile("C", OD.WS);
                        
                    }                    
                    else 
                    {
                            // Key 10 selects the first row (hashZa starts at 1) and forces the
                            // payment type to "BA". Any other key selects row code-1, and a code
                            // without a row in hashZa throws a NullReferenceException.
                            if (OD.OMDaten.KeyCode == 10)
                            {
                                zeileIndex = 1;
                            }
                            else
                            {
                                zeileIndex = OD.OMDaten.KeyCode - 1;
                            }

                        string zahlart = hashZa[zeileIndex].ToString();

                        string[] strListe;
						strListe = zahlart.Split('|');
                        if (strListe != null)
                        {
                            // The mwst field is "1" only when the MWST list chose its first row
                            // (smwst 1); otherwise it is "0".
                            if (bmwst)
                            {
                                if (smwst == 1)
                                {
                                    mwst = smwst.ToString();
                                }
                                else
                                {
                                    mwst = "0";
                                }
                            }
                            else
                            {
                                mwst = "0";
                            }

                            // A formular chosen from a list overrides field 2 of the record; the
                            // fifth row (sformular 5) is sent as "0".
                            if (sform)
                            {
                                if (sformular == 5)
                                    formular = "0";
                                else
                                    formular = sformular.ToString();                                
                            }
                            else
                            {
                                formular = strListe[2].ToString();
                            }

                            zm = strListe[0].Trim();
                            if (OD.OMDaten.KeyCode == 10)
                            {
                                za = "BA";
                            }
                            else
                                za = strListe[1].Trim();

                            // CHIP records are not written yet. The record is stored and the
                            // configured readers are started; TouchMenuCard completes it or writes
                            // "CCHIP".
                            if (zm.Trim() == "CHIP")
                            {
                                chipZahlungssatz = zm.PadRight(6) + "|" + za + "|" + formular + "|" + mwst;
                                if (OD.OMDaten.IsoCardReader == true)
                                    EnableIsoReader(OD);

                                if (OD.OMDaten.LegicCardReader == true)
                                {
                                    EnableLegicReader(OD);
                                }
                            }
                            else
                            {
                                WriteZahlungsatz(zm, za, formular, OD.WS, mwst);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the record the same way as the button path, for a row of the ZMZM list. index is
        /// the ListIndex and selects the record stored by CreateRechnungsList.
        /// </summary>
        private void ListZAPressed(int index)
        {
            string formular = string.Empty;
            string mwst = string.Empty;
            string ws = string.Empty;
            string zm = string.Empty;
            string za = string.Empty;

            string[] strListe;

            string text = hashZaList[index].ToString();

            strListe = text.Split('|');

            if (bmwst)
            {
                if (smwst == 1)
                {
                    mwst = smwst.ToString();
                }
                else
                {
                    mwst = "0";
                }
            }
            else
            {
                mwst = "0";
            }

            if (sform)
            {
                if (sformular == 5)
                    formular = "0";
                else
                    formular = sformular.ToString();
            }
            else
            {
                formular = strListe[2].ToString();
            }
            

            zm = strListe[0].Trim();
            za = strListe[1].Trim();
            

            WriteZahlungsatz(zm, za, formular, _OD.WS, mwst);
        }

        /// <summary>
        /// Writes "code|type|formular|mwst" with the code padded to six characters, e.g. "ZM2",
        /// "KR", "3", "0" becomes "ZM2   |KR|3|0". Afterwards it clears the row and formular
        /// choice, but bmwst stays set.
        /// </summary>
        private void WriteZahlungsatz(string zm, string za, string formular, string ws, string mwst)
        {
            string s = zm.PadRight(6) + "|" + za + "|" + formular + "|" + mwst;
            GalvoniaFilePCOM.WriteGalvoniaFile(s, ws);
            zeileIndex = -1;
            sform = false;
        }

        public void NumpadClosed(GalvoniaDevice OD)
        {
            // Empty input writes "C".
            if (OD.OMDaten.Daten != string.Empty)
            {
                // ANZAHLGAESTE mode clears its flag and sends the number as a sign and five
                // digits, e.g. 12 gives "+|00012|". Text that is not an integer sends "+|00000|".
                if (_OD.OMDaten.IsAnzahlGaeste == true)
                {
                    _OD.OMDaten.IsAnzahlGaeste = false;
                    string sign = "+";
                    int anzahl = 0;
                    if (int.TryParse(OD.OMDaten.Daten, out anzahl))
                    {
                        if (anzahl < 0)
                            sign = "-";

                        GalvoniaFilePCOM.WriteGalvoniaFile("OK", sign + "|" + string.Format("{0:D5}|", anzahl), OD.WS);
                    }
                    else
                    {
                        GalvoniaFilePCOM.WriteGalvoniaFile("OK", sign + "|" + string.Format("{0:D5}|", 0), OD.WS);
                    }
                }
                else
                {
                    int amount = 0;
                    // With clsVariablen.schweiz set, every comma is turned into a dot before
                    // parsing.
                    if (clsVariablen.schweiz == true)
                    {
                        if (OD.OMDaten.Daten.Contains(","))
                        {
                            char[] sArray = OD.OMDaten.Daten.ToCharArray();
                            OD.OMDaten.Daten = string.Empty;
                            for (int i = 0; i < sArray.Length; i++)
                            {
                                if (sArray[i] == ',')
                                {
                                    sArray[i] = '.';
                                }
                                OD.OMDaten.Daten += sArray[i].ToString();
                            }
                        }
                    }
                    // The value is rounded to two places, scaled to hundredths and sent as 16
                    // digits: "12.5" becomes 1250 and "0000000000001250|".
                    amount = (int)System.Math.Round(System.Math.Round((double.Parse(OD.OMDaten.Daten)), 2) * 100);
                    
                    GalvoniaFilePCOM.WriteGalvoniaFile("OK", string.Format("{0:D16}|", amount), OD.WS);
                }
            }
            else
                GalvoniaFilePCOM.WriteGalvoniaFile("C", OD.WS);
        }

        /// <summary>
        /// Clears the window, opens a numeric entry with the given title and starts input. Unlike
        /// GetString, it does not change getStringCounter.
        /// </summary>
        public void ShowNumPadTischnummer(GalvoniaDevice OD, string title)
        {
            OD.FrmOM.axOman.opendevice(OD.Serial,16);
            OD.FrmOM.axOman.TouchEnable();
            OD.FrmOM.axOman.SysMode(4);
            OD.FrmOM.axOman.DefWindow(2, 0, 0, 160, 160);
            OD.FrmOM.axOman.clrscr();
            OD.FrmOM.axOman.GetNumber(16, title);
            
            OD.FrmOM.axOman.getstring(255, 255, 0);
            OD.FrmOM.axOman.closedevice(OD.Serial);
        }

        private void GetString(GalvoniaDevice OD)
        {
            // Counts the input it starts so HandleDaten does not start a second one.
            getStringCounter++;
            OD.FrmOM.axOman.opendevice(OD.Serial,16);
            OD.FrmOM.axOman.getstring(255, 255, 0);
            OD.FrmOM.axOman.closedevice(OD.Serial);
        }


        public void HandleDaten(GalvoniaDevice OD) 
        {
            // Each host data message answers one pending getstring.
            getStringCounter--;
            if (OD.OMDaten.Daten == "SIGN")
            {
                string s = string.Empty; 
                string z = string.Empty;
                string n = string.Empty;
                string[] strListe = OD.OMDaten.Daten2.Split('|');
                // The bitmap name comes from fields 0 and 1, e.g. "12" and "3" give the sign path
                // + "OM123.bmp".
                OD.OMDaten.FilenameSign = clsVariablen.GetPathOfSign() + "OM" + strListe[0].Trim() + strListe[1].Trim() + ".bmp";
                OD.OMDaten.FilenameSignWithoutPath = "Sign.bmp";                
                // Field 5 in hundredths is formatted with two decimals and prefixed by field 4.
                // Field 3 and field 2 are passed to ShowBeforeFax as name and zimmer.
                if (strListe.Length > 2)
                {
                    s = string.Format("{0:F2}", System.Math.Round((double.Parse(strListe[5].Trim()) / 100),2)); ;
                    s = strListe[4].Trim() + s;
                    z = strListe[3].Trim();
                    n = strListe[2].Trim();
                }
                if (strListe.Length > 6)
                {
                    // A field 6 of "1" sets UseMrtReport to false; any other value sets it to
                    // true.
                    if (strListe[6].Trim() == "1")
                    {
                        clsVariablen.UseMrtReport = false;
                    }
                    else
                    {
                        clsVariablen.UseMrtReport = true;
                    }
                }
                ShowBeforeFax(s, z, n);
                OD.OMDaten.Daten = string.Empty;
                OD.OMDaten.Daten2 = string.Empty;
                
            }
            else if (OD.OMDaten.Daten == "SHOW-GUTSCHEIN")
            {
                OD.FrmOM.axOman.opendevice(OD.Serial, 16);
                OD.FrmOM.axOman.flushkeyboard();
                OD.FrmOM.axOman.runmacro(109);
                OD.FrmOM.axOman.runmacro(110);
                OD.FrmOM.axOman.runmacro(111);
                OD.FrmOM.axOman.runmacro(112);
                OD.FrmOM.axOman.closedevice(OD.Serial);

                OD.OMDaten.OmLetzteWarengruppe = clsVariablen.OMLetzteKarte;

                OD.OMDaten.Daten = string.Empty;
                gutscheincode = string.Empty;
                // From now on TouchButtonPressed collects touches as the Gutschein code until key
                // 17 or 18.
                bGutschein = true;
            }
			else if (OD.OMDaten.Daten == "SHOW-TISCH")
            {
                // Both numeric prompts use ShowNumPadTischnummer; only ANZAHLGAESTE sets
                // IsAnzahlGaeste, which changes how NumpadClosed formats the result.
                ShowNumPadTischnummer(OD, "Gäste Tisch eingeben");
                OD.OMDaten.Daten = string.Empty;
                OD.OMDaten.Daten2 = string.Empty;
            }
            else if (OD.OMDaten.Daten == "ANZAHLGAESTE")
            {
                OD.OMDaten.IsAnzahlGaeste = true;
                ShowNumPadTischnummer(OD, "Anzahl Gäste eingeben");
                OD.OMDaten.Daten = string.Empty;
                OD.OMDaten.Daten2 = string.Empty;
            }
            else if (OD.OMDaten.Daten == "OMG")
            {
                clsHelpFunc.PrintBillToOMGuertel(OD);
                // The extra "OK" is written only when clsVariablen.oldVersion is set.
                if (clsVariablen.oldVersion == true)
                    GalvoniaFilePCOM.WriteGalvoniaFile("OK", OD.WS);
                OD.OMDaten.Daten = string.Empty;
                OD.OMDaten.Daten2 = string.Empty;
            }
            else
            {
                // List choices are handled here. "MWST" stores the chosen row. A "ZMZM" row not
                // left via exit writes its record at once. Any other list sets the formular
                // number, unless key 99 clears the formular choice or key 999 returns without
                // restarting input.
                if (OD.OMDaten.Daten2 == "MWST")
                {
                    bmwst = true;
                    smwst = OD.OMDaten.ListIndex + 1;
                }
                if ((OD.OMDaten.Daten2 == "ZMZM") && (OD.OMDaten.ExitList == false))
                {
                    ListZAPressed(OD.OMDaten.ListIndex);
                }
                else
                {                    
                    if (OD.OMDaten.KeyCode == 999)
                    {
                        return;
                    }

                    if (OD.OMDaten.KeyCode == 99)
                    {                                           
                        sform = false;
                    }
                    else if (OD.OMDaten.Daten2 != "MWST")
                    {
                        sformular = OD.OMDaten.ListIndex + 1;
                        sform = true;
                    }

                    OD.OMDaten.BonierMenge = string.Empty;

                    // Input is restarted only when no getstring is pending, which avoids a second
                    // open read.
                    if (getStringCounter == 0)
                    {
                        getStringCounter++;
                        OD.FrmOM.axOman.opendevice(OD.Serial,16);
                        OD.FrmOM.axOman.TouchEnable();
                        OD.FrmOM.axOman.getstring(255, 255, 0);
                        OD.FrmOM.axOman.closedevice(OD.Serial);
                    }
                }
            }
        }

        /// <summary>
        /// Shows a reading message and an "Abbruch" button with key code 9, then sends the five
        /// bytes below to the device as one string built with Encoding.Default.
        /// </summary>
        private void EnableLegicReader(GalvoniaDevice OD)
        {
            byte Ordnungszahl = 27;
            byte Promptcode = (byte)182; //B6h;
            byte Anzahlbytes = 1;
            byte Prompt = 1;
            byte Tattoo = 128;

            try
            {
                OD.FrmOM.axOman.opendevice(OD.Serial, 16);
                OD.FrmOM.axOman.CLS();
                OD.FrmOM.axOman.Locate(3, 4);
                OD.FrmOM.axOman.printoem("Chip wird gelesen");
                OD.FrmOM.axOman.Locate(3, 6);
                OD.FrmOM.axOman.TouchButton(3, 9, 64, 0, "", OD.FrmOM.axOman.convertoem("Abbruch"));
                OD.FrmOM.axOman.SendSequence(Encoding.Default.GetString(new byte[] { Ordnungszahl, Promptcode, Anzahlbytes, Prompt, Tattoo }));
                
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile("EnableLegicReader - Exception" + ex.Message);
            }
            finally
            {
                OD.FrmOM.axOman.closedevice(OD.Serial);
            }

        }

        /// <summary>
        /// Works like EnableLegicReader but without the "Abbruch" button, sending its own five-byte
        /// sequence.
        /// </summary>
        private void EnableIsoReader(GalvoniaDevice OD)
        {
            byte Ordnungszahl = (byte)27;
            byte Promptcode = (byte)183;
            byte Anzahlbytes = 1;
            byte Tattoo = (byte)138;
            try
            {
                OD.FrmOM.axOman.opendevice(OD.Serial, 16);
                OD.FrmOM.axOman.CLS();
                OD.FrmOM.axOman.Locate(3, 4);
                OD.FrmOM.axOman.printoem("Chip wird gelesen");

                OD.FrmOM.axOman.SendSequence(Encoding.Default.GetString(new byte[] { Ordnungszahl, Promptcode, Anzahlbytes, Anzahlbytes, Tattoo }));
            }
            catch
            { }
            finally
            {
                OD.FrmOM.axOman.closedevice(OD.Serial);
            }

        }

        
        #endregion

        #region IGalvoniaState Member


        public IGalvoniaState ReturnState()
        {
            // Logs the request and then always throws, so no next state can be obtained from this
            // class.
            WriteLog.WriteLogFile("ReturnState: RechnungsDruck");
            throw new Exception("The method or operation is not implemented.");           
        }
        
        #endregion


        #region IGalvoniaState Member


        public void TouchMenuCard(GalvoniaDevice OD)
        {
            // Card data completes the record stored in chipZahlungssatz. A numeric LEGIC number
            // loses its leading zeros, e.g. "0012345" is sent as "12345" padded to ten characters.
            if (OD.OMDaten.Daten == "LEGIC")
            {
                if (!string.IsNullOrEmpty(OD.OMDaten.Daten2))
                {
                    int i;
                    // Card number padded to 10 characters; data that does not parse is passed
                    // through as received.
                    string s = chipZahlungssatz + "|" + (int.TryParse(OD.OMDaten.Daten2, out i) ? string.Format("{0:D}", i) : OD.OMDaten.Daten2).PadRight(10);
                    GalvoniaFilePCOM.WriteGalvoniaFile(s, OD.WS);
                }
                else
                {
                    // Without card data the touch layout and screen are cleared and "CCHIP" is
                    // written.
                    OD.FrmOM.axOman.opendevice(OD.Serial, 16);
                    OD.FrmOM.axOman.TouchReset();
                    OD.FrmOM.axOman.CLS();
                    OD.FrmOM.axOman.closedevice(OD.Serial);
                    GalvoniaFilePCOM.WriteGalvoniaFile("CCHIP", OD.WS);
                }
            }
            if (OD.OMDaten.Daten == "ISO")
            {
                if (!string.IsNullOrEmpty(OD.OMDaten.Daten2))
                {
                    string s = chipZahlungssatz + "|" + OD.OMDaten.Daten2;
                    GalvoniaFilePCOM.WriteGalvoniaFile(s.PadRight(10), OD.WS);
                }
                else
                {
                    OD.FrmOM.axOman.opendevice(OD.Serial, 16);
                    OD.FrmOM.axOman.TouchReset();
                    OD.FrmOM.axOman.CLS();
                    OD.FrmOM.axOman.closedevice(OD.Serial);
                    GalvoniaFilePCOM.WriteGalvoniaFile("CCHIP", OD.WS);
                }
            }
            // In every case the row and formular choice are cleared, as after a written record.
            zeileIndex = -1;
            sform = false;
        }


        #endregion

        private void ShowFax()
        {
            int i = 0;
            try
            {
                _OD.FrmOM.axOman.opendevice(_OD.Serial, 16);
                // Both branches run the same macro.
                if (clsVariablen.UseMrtReport == true)
                {
                    _OD.FrmOM.axOman.runmacro(103);
                }
                else
                {
                    _OD.FrmOM.axOman.runmacro(103);
                }

            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile(ex.Message);
            }
            finally
            {
                _OD.FrmOM.axOman.closedevice(_OD.Serial);
            }
        }

        /// <summary>
        /// All three lines depend on betrag being non-empty, so an empty amount shows only the
        /// macro screen. Rows start at 1 and advance after each printed line.
        /// </summary>
        private void ShowBeforeFax(string betrag, string name, string zimmer)
        {
            int i = 1;
            try
            {
                _OD.FrmOM.axOman.opendevice(_OD.Serial, 16);
                _OD.FrmOM.axOman.runmacro(90);
                if (string.IsNullOrEmpty(betrag) == false)
                {
                    _OD.FrmOM.axOman.Locate(2, i);
                    _OD.FrmOM.axOman.printoem("Betrag: " + betrag);
                    i++;
                }

                if (string.IsNullOrEmpty(betrag) == false)
                {
                    _OD.FrmOM.axOman.Locate(2, i);
                    _OD.FrmOM.axOman.printoem(zimmer);
                    i++;
                }

                if (string.IsNullOrEmpty(betrag) == false)
                {
                    _OD.FrmOM.axOman.Locate(2, i);
                    _OD.FrmOM.axOman.printoem(name);
                }
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile(ex.Message);
            }
            finally
            {
                // Input is started in finally, even after a logged error, before the device is
                // closed.
                _OD.FrmOM.axOman.getstring(255, 255, 0);
                _OD.FrmOM.axOman.closedevice(_OD.Serial);
            }
        }
    }
}
