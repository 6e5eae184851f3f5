/*
 * Runs a touch-terminal screen for splitting a table's booked lines: it shows a paged list with
 * two quantities per row and moves quantities between them when a row's arrow keys are touched.
 * CreateMask builds the split state from the device's data and draws the page, and it has to run
 * first because every later handler reads SplittPos and BonierListe. TouchButtonPressed handles
 * row, page and finish keys. NumpadClosed and HandleDaten take the terminal's text, numpad and
 * order-card input, and results reach the host as files written through GalvoniaFilePCOM. The
 * handlers share the current page list, the touched row index, a pending quantity and a counter of
 * outstanding getstring requests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace KassePelrivexGalvonia {
    /// <summary>
    /// Screen state object: each handler receives the device, and ReturnState keeps this same
    /// instance active.
    /// </summary>
    public class clsSplitten : IGalvoniaState {
        /// <summary>
        /// Device given to the constructor; ButtonUpDown and the full-page redraws inside
        /// TouchButtonPressed draw through it instead of through the handler's argument.
        /// </summary>
        GalvoniaDevice _OD;

        private int ForeColor = 1;
        private int BackColor = 0;
        private int OverWrite = 0;
        private int PropOff = 1;
        private int FontType = 0;
        private int Height1 = 4;
        private int Width1 = 0;

        /// <summary>
        /// Rows of the page now shown, taken from SplittPos.BlaetterList; row strings are
        /// '|'-separated and field 0 is the key used to look up and shift a position.
        /// </summary>
        private List<string> BonierListe;
        /// <summary>
        /// Index of the last touched row, derived from the key code; it stays -1 until a row key
        /// arrives, and RefreshSplittArtikel reads it to pick the row to redraw.
        /// </summary>
        private int zeileIndex = -1;
        /// <summary>
        /// Set by a middle click on a quantity key so that the next NumpadClosed stores the typed
        /// number in menge instead of sending it on as an amount.
        /// </summary>
        private bool bMengeEingeben = false;

        /// <summary>
        /// Split state for the current table, rebuilt on each CreateMask; it does the left/right
        /// shifts, paging, totals and the booking list that is written out.
        /// </summary>
        private GalvoniaTischSplittPosition SplittPos;
        /// <summary>
        /// Chooses which macro and redraw variant is used, and whether key 30 writes "UEBERNEHMEN"
        /// or "SPLITTUM"; CreateMask sets it when the incoming data is "MB".
        /// </summary>
        private bool isMBaktive = false;
        /// <summary>
        /// Set by key 30 outside MB mode so that the next table-number prompt enables the card
        /// reader instead of the plain numpad.
        /// </summary>
        private bool bActivateOrdercardReader = false;
        /// <summary>
        /// Quantity to move on the next shift; 0 until a numpad entry sets it, and it goes back to
        /// 0 after a shift (in most branches only after a successful one).
        /// </summary>
        private int menge = 0;

        private bool isMB = false;

        /// <summary>
        /// Counts getstring requests still waiting for an answer. Each touch or data event
        /// decrements it and each issued request increments it, so the guarded calls (== 0) issue a
        /// new request only when none is pending.
        /// </summary>
        private int getStringCounter = 0;

        /// <summary>
        /// Keeps the device for helpers that take no device parameter.
        /// </summary>
        public clsSplitten(GalvoniaDevice OD) {
            _OD = OD;
        }

        /// <summary>
        /// Terminal initialisation is left to clsHelpFunc.InitOM.
        /// </summary>
        public void PowerOn(GalvoniaDevice OD) {
            clsHelpFunc.InitOM(OD);
        }

        public void PowerOff(GalvoniaDevice OD) {
            WriteLog.WriteLogFile("PowerOff:" + OD.WS + " clsRetrZi");
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Builds the split state, opens the device, runs the macro that matches the data mode and
        /// draws the full page. The device is always closed in finally, and exceptions are only
        /// logged.
        /// </summary>
        public void CreateMask(GalvoniaDevice OD) {
            // A new mask starts with no outstanding request; ShowBonierArtikel raises the counter
            // to 1 when it issues its getstring.
            getStringCounter = 0;

            bActivateOrdercardReader = false;
            try {
                // Has to come before the drawing, because ShowBonierArtikel reads SplittPos totals
                // and BonierListe.
                BonierlisteBearbeiten(OD.OMDaten);

                OD.FrmOM.axOman.opendevice(OD.Serial, (int)EldaTor.DEVICE_IDS.DEV_OM);
                // "MB" selects macro 77 and MB mode; any other value selects macro 56. The two
                // redraw helpers below repeat the same choice.
                if (OD.OMDaten.Daten == "MB") {
                    OD.FrmOM.axOman.runmacro(77);
                    isMBaktive = true;
                }
                else {
                    isMBaktive = false;
                    OD.FrmOM.axOman.runmacro(56);
                }
                // Passes true as the init flag for each row position on this first draw; every
                // later redraw passes false.
                ShowBonierArtikel(OD, true);
            }
            catch (Exception ex) {
                WriteLog.WriteLogFile(ex.Message);
            }
            finally {
                OD.FrmOM.axOman.closedevice(OD.Serial);
            }
        }

        /// <summary>
        /// Sends the pending message-box data to the host file for this workstation.
        /// </summary>
        public void KasseAnforderungMBOX(GalvoniaDevice OD) {
            GalvoniaFilePCOM.WriteGalvoniaFile(OD.OMDaten.MSGBoxDaten, OD.WS);
        }

        /// <summary>
        /// Answers the host's dialog request with a fixed "OK".
        /// </summary>
        public void KasseAnforderungDBOX(GalvoniaDevice OD) {
            GalvoniaFilePCOM.WriteGalvoniaFile("OK", OD.WS);
        }

        public void KasseSetMBOX(GalvoniaDevice OD) {
            clsHelpFunc.ShowMessageBox(OD);
        }

        /// <summary>
        /// Dispatches a touch by key code. Codes 101-109 and 121-129 shift row KeyCode-101 or
        /// KeyCode-121. Codes 111-119 act on row KeyCode-111 according to the touch type. 26/27
        /// page, 28 continues, and 29/30 write the booking list. Every path that changes a row
        /// redraws it, and every path that leaves the screen unchanged re-requests input, so the
        /// terminal keeps waiting for a touch.
        /// </summary>
        public void TouchButtonPressed(GalvoniaDevice OD) {
            // This touch answers the outstanding getstring request.
            getStringCounter--;
            int MenuCardPlusMin = 100;
            int MenuCardButtons = 130;
            int TouchMenuCardRechts = 17;
            bool fromMenueCard = false;

            try {

                // Row keys occupy 101-129, in three blocks of up to nine rows: 101-109, 111-119
                // and 121-129.
                if (OD.OMDaten.KeyCode > MenuCardPlusMin && OD.OMDaten.KeyCode < MenuCardButtons) {
                    //ArtikelRightLeft 101-120
                    #region ArtikelRight 101-110
                    if (OD.OMDaten.KeyCode > MenuCardPlusMin && OD.OMDaten.KeyCode < MenuCardPlusMin + 10) {
                        // Key 101 maps to row 0; for example, key 104 gives 104 - 101 = 3.
                        zeileIndex = OD.OMDaten.KeyCode - (MenuCardPlusMin + 1);

                        // A key beyond the rows on this page does not shift anything; it only
                        // re-arms input.
                        if (BonierListe.Count > zeileIndex) {

                            string[] item = BonierListe[zeileIndex].Split(new char[] { '|' });
                            // These keys call SplittToLeft with the pending quantity; the result
                            // is either the new row string or "BL".
                            string postoshift = SplittPos.SplittToLeft(item[0], menge, zeileIndex);
                            // "BL" leaves the row unchanged and only requests new input; menge is
                            // kept here.
                            if (postoshift == "BL") {
                                GetString(OD);
                                return;
                            }

                            // Store the shifted row before the side-dish refresh, which may
                            // overwrite other rows.
                            BonierListe[zeileIndex] = postoshift;
                            menge = 0;
                            // After a shift that also touches dependent positions, every DicSpPos
                            // entry that is an isBeilage whose Tiposhaupt equals this row's key
                            // gets its row rebuilt, provided its ZIndex is on this page. Several
                            // rows can change, so the whole page is redrawn.
                            if (SplittPos.RefreshBeilagen) {
                                SplittPos.RefreshBeilagen = false;

                                // Nothing is rebuilt when the row's key is not in DicSpPos; the
                                // page is still redrawn.
                                if (SplittPos.DicSpPos.ContainsKey(item[0])) {
                                    foreach (var Beilage in SplittPos.DicSpPos) {
                                        if (Beilage.Value.Tiposhaupt == item[0] && Beilage.Value.isBeilage) {
                                            if (!(Beilage.Value.ZIndex > BonierListe.Count - 1))
                                                BonierListe[Beilage.Value.ZIndex] = Beilage.Value.GetNewStringTisch();
                                        }
                                    }
                                }
                                if (isMBaktive)
                                    ShowBonierArtikelMB(_OD, false);
                                else ShowBonierArtikelBeilagen(_OD, false);
                            }
                            else {
                                // Only this row changed, so only it and the header totals are
                                // redrawn.
                                RefreshSplittArtikel(OD);
                            }

                        }
                        else {
                            // No extra request is issued while one is already pending.
                            if (getStringCounter == 0)
                                GetString(OD);
                        }

                        return;
                    }
                    #endregion
                    #region ArtikelLeft 120-130
                    if (OD.OMDaten.KeyCode > MenuCardPlusMin + 20 && OD.OMDaten.KeyCode < MenuCardButtons) {
                        // Key 121 maps to row 0; for example, key 125 gives 125 - 121 = 4.
                        zeileIndex = OD.OMDaten.KeyCode - (MenuCardPlusMin + 21);

                        if (BonierListe.Count > zeileIndex) {

                            string[] item = BonierListe[zeileIndex].Split(new char[] { '|' });
                            // These keys call SplittToRight; apart from "BL" and the new row
                            // string, it can return "MB".
                            string postoshift = SplittPos.SplittToRight(item[0], menge, zeileIndex);

                            if (postoshift == "BL") {
                                GetString(OD);
                                return;
                            }

                            if (SplittPos.RefreshBeilagen) {
                                BonierListe[zeileIndex] = postoshift;
                                SplittPos.RefreshBeilagen = false;
                                fromMenueCard = true;
                                if (SplittPos.DicSpPos.ContainsKey(item[0])) {
                                    foreach (var Beilage in SplittPos.DicSpPos) {
                                        if (Beilage.Value.Tiposhaupt == item[0] && Beilage.Value.isBeilage) {
                                            if (!(Beilage.Value.ZIndex > BonierListe.Count - 1))
                                                BonierListe[Beilage.Value.ZIndex] = Beilage.Value.GetNewStringTisch();
                                        }
                                    }
                                }
                            }
                            // On "MB" the list is reordered by SplittToRightWithSorting, and the
                            // full page is redrawn only when that call returns true; otherwise
                            // only this row is refreshed.
                            if (postoshift == "MB") {
                                fromMenueCard = SplittPos.SplittToRightWithSorting(BonierListe, item[0]);
                            }
                            else {
                                BonierListe[zeileIndex] = postoshift;
                            }
                            menge = 0;

                            // A full redraw happens when side dishes were rebuilt or the sorting
                            // asked for it.
                            if (fromMenueCard) {

                                if (isMBaktive)
                                    ShowBonierArtikelMB(_OD, false);

                                else ShowBonierArtikelBeilagen(_OD, false);
                            }
                            else RefreshSplittArtikel(OD);

                        }
                        else {
                            if (getStringCounter == 0) GetString(OD);
                        }

                        return;

                    }
                    #endregion
                    #region Menge 111-119
                    if (OD.OMDaten.KeyCode > MenuCardPlusMin + 10 && OD.OMDaten.KeyCode < MenuCardPlusMin + 20) {
                        // Key 111 maps to row 0; for example, key 115 gives 115 - 111 = 4. The
                        // touch type chooses the action.
                        zeileIndex = OD.OMDaten.KeyCode - (MenuCardPlusMin + 11);

                        // A left touch on the quantity field behaves like the 121-129 keys: it
                        // calls SplittToRight and handles "MB" the same way.
                        if (OD.OMDaten.TouchTypes == EldaTor.TOUCH_TYPES.LEFT) {
                            if (BonierListe.Count > zeileIndex) {

                                string[] item = BonierListe[zeileIndex].Split(new char[] { '|' });
                                string postoshift = SplittPos.SplittToRight(item[0], menge, zeileIndex);

                                if (postoshift == "BL") {
                                    GetString(OD);
                                    return;
                                }

                                if (SplittPos.RefreshBeilagen) {
                                    BonierListe[zeileIndex] = postoshift;
                                    SplittPos.RefreshBeilagen = false;
                                    fromMenueCard = true;
                                    if (SplittPos.DicSpPos.ContainsKey(item[0])) {
                                        foreach (var Beilage in SplittPos.DicSpPos) {
                                            if (Beilage.Value.Tiposhaupt == item[0] && Beilage.Value.isBeilage) {
                                                if (!(Beilage.Value.ZIndex > BonierListe.Count - 1))
                                                    BonierListe[Beilage.Value.ZIndex] = Beilage.Value.GetNewStringTisch();
                                            }
                                        }
                                    }
                                }
                                if (postoshift == "MB") {
                                    fromMenueCard = SplittPos.SplittToRightWithSorting(BonierListe, item[0]);
                                }
                                else {
                                    BonierListe[zeileIndex] = postoshift;
                                }

                                menge = 0;
                                if (fromMenueCard) {
                                    if (isMBaktive)
                                        ShowBonierArtikelMB(_OD, false);

                                    else ShowBonierArtikelBeilagen(_OD, false);

                                }
                                else RefreshSplittArtikel(OD);

                            }
                            else {
                                if (getStringCounter == 0) GetString(OD);
                            }
                            return;
                        }
                        // A right touch behaves like the 101-109 keys and calls SplittToLeft.
                        if (OD.OMDaten.TouchTypes == EldaTor.TOUCH_TYPES.RIGHT) {
                            if (BonierListe.Count > zeileIndex) {

                                string[] item = BonierListe[zeileIndex].Split(new char[] { '|' });
                                string postoshift = SplittPos.SplittToLeft(item[0], menge, zeileIndex);
                                // Here menge is cleared before the "BL" check, so an entered
                                // quantity is dropped even when nothing moves.
                                menge = 0;
                                if (postoshift == "BL") {
                                    GetString(OD);
                                    return;
                                }

                                BonierListe[zeileIndex] = postoshift;
                                if (SplittPos.RefreshBeilagen) {
                                    SplittPos.RefreshBeilagen = false;
                                    if (SplittPos.DicSpPos.ContainsKey(item[0])) {
                                        foreach (var Beilage in SplittPos.DicSpPos) {
                                            if (Beilage.Value.Tiposhaupt == item[0] && Beilage.Value.isBeilage) {
                                                if (!(Beilage.Value.ZIndex > BonierListe.Count - 1))
                                                    BonierListe[Beilage.Value.ZIndex] = Beilage.Value.GetNewStringTisch();
                                            }
                                        }
                                    }

                                    if (isMBaktive)
                                        ShowBonierArtikelMB(_OD, false);

                                    else ShowBonierArtikelBeilagen(_OD, false);

                                }
                                else {
                                    RefreshSplittArtikel(OD);
                                }
                            }
                            else {
                                if (getStringCounter == 0) GetString(OD);
                            }
                            return;

                        }
                        // A middle click opens a numpad (macro 86) for a quantity on a row that
                        // exists; the typed value arrives in NumpadClosed and is stored in menge
                        // because of bMengeEingeben.
                        if (OD.OMDaten.TouchTypes == EldaTor.TOUCH_TYPES.MIDDLE_CLICK) {
                            if (BonierListe.Count > 0) {
                                if (zeileIndex <= BonierListe.Count - 1) {
                                    OD.FrmOM.axOman.opendevice(OD.Serial, (int)EldaTor.DEVICE_IDS.DEV_OM);
                                    OD.FrmOM.axOman.runmacro(86);
                                    if (getStringCounter == 0) {
                                        getStringCounter++;
                                        OD.FrmOM.axOman.getstring(255, 255, 0);
                                    }
                                    OD.FrmOM.axOman.closedevice(OD.Serial);
                                    // Set after the device is closed; it has to be set before the
                                    // numpad reply is handled.
                                    bMengeEingeben = true;

                                    return;
                                }
                            }
                        }
                        // A long click does the same as a middle click.
                        if (OD.OMDaten.TouchTypes == EldaTor.TOUCH_TYPES.MIDDLE_LONG_CLICK) {
                            if (BonierListe.Count > 0) {
                                if (zeileIndex <= BonierListe.Count - 1) {
                                    OD.FrmOM.axOman.opendevice(OD.Serial, (int)EldaTor.DEVICE_IDS.DEV_OM);
                                    OD.FrmOM.axOman.runmacro(86);
                                    if (getStringCounter == 0) {
                                        getStringCounter++;
                                        OD.FrmOM.axOman.getstring(255, 255, 0);
                                    }
                                    OD.FrmOM.axOman.closedevice(OD.Serial);
                                    bMengeEingeben = true;

                                    return;
                                }
                            }
                        }
                    }
                    #endregion
                }
                #region Zehnertastatur 1-10
                // Only reached for row-range codes that did not return above, such as 110, 120, or
                // a 111-119 touch of another type or on a missing row; these just re-arm input.
                if (OD.OMDaten.KeyCode > MenuCardPlusMin && OD.OMDaten.KeyCode < MenuCardButtons) {

                    if (getStringCounter == 0) GetString(OD);
                    return;
                }
                #endregion
                #region PageUp PageDown
                // 26 pages up and 27 pages down through SplittPos.
                if (OD.OMDaten.KeyCode == 26) {
                    ButtonUpDown("PGUP");
                    return;
                }

                if (OD.OMDaten.KeyCode == 27) {
                    ButtonUpDown("PGDN");
                    return;
                }
                #endregion
                #region Fortsetzen
                // 28 tells the host to continue with a plain "C".
                if (OD.OMDaten.KeyCode == 28) {
                    GalvoniaFilePCOM.WriteGalvoniaFile("C", OD.WS);
                    return;
                } 
                #endregion
                #region Continue end Umbuchen
                // 29 writes the current split as a "SPLITTUM" booking list.
                if (OD.OMDaten.KeyCode == 29) {
                    GalvoniaFilePCOM.WriteGalvoniaFile("SPLITTUM", SplittPos.ListTischPosUmbuchen(), OD.WS);
                    return;
                }
                #endregion
                #region Saldo Umbuchen
                // In MB mode 30 writes the list as "UEBERNEHMEN". Otherwise it writes "SPLITTUM"
                // and arms the card reader for the following table prompt.
                if (OD.OMDaten.KeyCode == 30) {
                    if (isMBaktive) {
                        GalvoniaFilePCOM.WriteGalvoniaFile("UEBERNEHMEN", SplittPos.ListTischPosUmbuchen(), OD.WS);
                    }
                    else {
                        bActivateOrdercardReader = true;
                        GalvoniaFilePCOM.WriteGalvoniaFile("SPLITTUM", SplittPos.ListTischPosUmbuchen(), OD.WS);
                        return;
                    } 
                    return;
                }
                #endregion
            }
            catch (Exception ex) {
                // Any failure still leaves a getstring request on the terminal so the screen does
                // not stall; the counter is not changed here, and the error is then logged.
                OD.FrmOM.axOman.opendevice(OD.Serial, (int)EldaTor.DEVICE_IDS.DEV_OM);
                OD.FrmOM.axOman.getstring(255, 255, 0);
                OD.FrmOM.axOman.closedevice(OD.Serial);
                WriteLog.OnLogFileEvent(new object(), new LogFileArgs(ex, "TouchButtonPressed", ex.Message, "clsSplitten"));
            }
        }

        /// <summary>
        /// Handles the numpad reply. After a middle click it becomes the shift quantity; otherwise
        /// it is a decimal amount sent to the host in hundredths as 16 zero-padded digits. Empty
        /// input or a parse failure sends "C".
        /// </summary>
        public void NumpadClosed(GalvoniaDevice OD) {
            try {
                if (bMengeEingeben) {
                    // Text that is not an integer, for example "abc", gives a quantity of 1.
                    if (!int.TryParse(OD.OMDaten.Daten, out menge))
                        menge = 1;

                    bMengeEingeben = false;
                }
                else {
                    // An empty entry counts as a cancel and writes "C".
                    if (OD.OMDaten.Daten != string.Empty) {
                        // In the Swiss setting every comma becomes a dot before parsing; for
                        // example, "12,50" becomes "12.50".
                        if (clsVariablen.schweiz) {
                            if (OD.OMDaten.Daten.Contains(",")) {
                                char[] cKomma;
                                cKomma = OD.OMDaten.Daten.ToCharArray();
                                OD.OMDaten.Daten = string.Empty;
                                for (int iKomma = 0; iKomma < cKomma.Length; iKomma++) {
                                    if (cKomma[iKomma] == ',') {
                                        cKomma[iKomma] = '.';
                                    }

                                    OD.OMDaten.Daten += cKomma[iKomma].ToString();
                                }
                            }
                        }
                        // Rounds to two decimals and then scales to hundredths; for example,
                        // "12.5" becomes 12.5, then 1250, and "{0:D16}" gives "0000000000001250".
                        int tisch = (int)Math.Round(Math.Round(double.Parse(OD.OMDaten.Daten), 2) * 100);
                        GalvoniaFilePCOM.WriteGalvoniaFile(String.Format("{0:D16}", tisch), OD.WS);
                    }
                    else GalvoniaFilePCOM.WriteGalvoniaFile("C", OD.WS);
                }
            }
            catch {
                GalvoniaFilePCOM.WriteGalvoniaFile("C", OD.WS);
            }
        }

        /// <summary>
        /// "OC" carries an order-card read; any other data is an answer to a getstring, which is
        /// either the table-display trigger or plain input that needs a new request.
        /// </summary>
        public void HandleDaten(GalvoniaDevice OD) {
            if (OD.OMDaten.Daten == "OC") {
                if (OD.OMDaten.KeyCode == 1) {
                    // Daten2 holds the card number in hex; for example, "1A" parses to 26.
                    long BonierNummer = long.Parse(OD.OMDaten.Daten2, System.Globalization.NumberStyles.HexNumber);
                    GalvoniaFilePCOM.WriteGalvoniaFile("T-OC", BonierNummer.ToString().PadRight(18), OD.WS);
                    // The host file already received the unscaled number; the stored table number
                    // is scaled by 100, so 26 becomes 2600.
                    BonierNummer = (long)Math.Round(BonierNummer * new decimal(1e2), 2);
                    OD.OMDaten.Tischnummer = BonierNummer;
                }
                else {
                    // An "OC" with any other key code is answered as a cancel.
                    GalvoniaFilePCOM.WriteGalvoniaFile("C", OD.WS);
                }
            }
            else {
                // This reply answers the outstanding getstring request.
                getStringCounter--;

                // "SHOW-TISCH" after key 30 (outside MB mode) enables the card reader in numpad
                // table-number mode when the device uses one and clears the flag. Otherwise it
                // runs macro 89.
                if (OD.OMDaten.Daten == "SHOW-TISCH") {
                    //Load Order Card Remit
                    if (bActivateOrdercardReader && OD.OMDaten.UseOrdercardReader) {
                        bActivateOrdercardReader = false;
                        if (OD.OMDaten.UseOrdercardReader) {
                            OD.FrmOM.axOman.opendevice(OD.Serial, (int)EldaTor.DEVICE_IDS.DEV_OM);
                            int NumPadTablenumberMode = (int)EldaTor.READER.NUMPAD | (int)EldaTor.CARD_READER_FLAGS.SELECT_TABLE_NUMBER_MODE | (int)EldaTor.CARD_READER_FLAGS.READ_ORDER_CARD;
                            OD.FrmOM.axOman.enablecardreader(NumPadTablenumberMode);
                            OD.FrmOM.axOman.closedevice(OD.Serial);
                        }
                    }
                    else {
                        OD.FrmOM.axOman.opendevice(OD.Serial, (int)EldaTor.DEVICE_IDS.DEV_OM);
                        OD.FrmOM.axOman.runmacro(89);
                        OD.FrmOM.axOman.closedevice(OD.Serial);
                    }

                }
                else {
                    // Any other reply re-arms input if nothing is pending.
                    if (getStringCounter == 0) GetString(OD);
                }
            }
        }

        /// <summary>
        /// The screen keeps itself as the active state after every event.
        /// </summary>
        public IGalvoniaState ReturnState() {
            return this;
        }

        /// <summary>
        /// Moves SplittPos one page; on success the list points at the new page, rows 1-8 are
        /// blanked and all rows are redrawn, and at the first or last page it only re-arms input.
        /// </summary>
        private void ButtonUpDown(string aktion) {
            bool ok = false;
            if (aktion == "PGDN") {
                ok = SplittPos.PageDown();
            }
            else {
                ok = SplittPos.PageUp();
            }

            if (ok) {
                BonierListe = SplittPos.BlaetterList;
                // LeerZeilen leaves the device open, and ShowBonierArtikel, which opens nothing
                // itself, closes it in finally, so these two calls have to stay in this order.
                LeerZeilen(_OD);

                ShowBonierArtikel(_OD, false);
            }
            else {
                if (getStringCounter == 0) GetString(_OD);
            }
        }

        private void ShowBonierArtikel(GalvoniaDevice OD, bool initar) {
            string sAnzahlzeilen = string.Empty;
            string sArtikel = string.Empty;
            string sMenge = string.Empty;
            string sPreis = string.Empty;
            string sArtikelbezeichnung = string.Empty;
            string sSumme = string.Empty;
            string sFunktion = string.Empty;
            List<string> SortierungsListe = new List<string>();
            clsHelpFunc ClsHF = new clsHelpFunc(OD);
            try {
                // The header comes from GetSumme as "left|right": field 0 goes to column 1,
                // "SPLITT" to column 7 and field 1 to column 15. Field 1 is also stored as
                // SuTisch.
                OD.FrmOM.axOman.Locate(1, 0);
                string[] tisch = SplittPos.GetSumme().Split(new char[] { '|' });
                OD.OMDaten.SuTisch = tisch[1];
                OD.FrmOM.axOman.printoem(tisch[0]);
                OD.FrmOM.axOman.Locate(7, 0);
                OD.FrmOM.axOman.printoem("SPLITT");
                OD.FrmOM.axOman.Locate(15, 0);
                OD.FrmOM.axOman.printoem(tisch[1]);
                // An empty BonierListe leaves the empty list, so only the header is drawn.
                if (BonierListe.Count > 0) SortierungsListe = BonierListe;
                int z = 1;
                foreach (string data in SortierungsListe) {
                    // Each row shows its first quantity right-aligned in 6 columns, "* " and the
                    // name from column 6, and the second quantity at column 24 after 10 columns
                    // are blanked.
                    GalvoniaTischPosition TP = new GalvoniaTischPosition(data, initar);
                    OD.FrmOM.axOman.Locate(0, z);
                    OD.FrmOM.axOman.printoem(TP.FMenge.PadLeft(6));
                    OD.FrmOM.axOman.Locate(6, z);
                    OD.FrmOM.axOman.printoem("* " + TP.FArbez);
                    OD.FrmOM.axOman.Locate(24, z);
                    OD.FrmOM.axOman.repeatsequence(10, " ");
                    OD.FrmOM.axOman.Locate(24, z);
                    // A zero second quantity leaves the blanked field empty. A non-numeric value
                    // throws, which stops drawing the remaining rows, but finally still issues the
                    // request.
                    if (int.Parse(TP.FMenge2) != 0)
                        OD.FrmOM.axOman.printoem(TP.FMenge2);
                    OD.FrmOM.axOman.selectfont(0);
                    z++;
                }

            }
            catch (Exception ex) {
                WriteLog.OnLogFileEvent(new object(), new LogFileArgs(ex, "ShowBonierArtikel", ex.Message, "clsSplitten"));
            }
            finally {
                // The finally block always counts and issues a getstring and closes the device,
                // even when drawing failed.
                getStringCounter++;
                OD.FrmOM.axOman.getstring(255, 255, 0);
                OD.FrmOM.axOman.closedevice(OD.Serial);
            }
        }

        /// <summary>
        /// Same layout as ShowBonierArtikel, but it opens the device itself and runs the MB macro
        /// 77 before drawing.
        /// </summary>
        private void ShowBonierArtikelMB(GalvoniaDevice OD, bool initar) {
            string sAnzahlzeilen = string.Empty;
            string sArtikel = string.Empty;
            string sMenge = string.Empty;
            string sPreis = string.Empty;
            string sArtikelbezeichnung = string.Empty;
            string sSumme = string.Empty;
            string sFunktion = string.Empty;
            List<string> SortierungsListe = new List<string>();
            clsHelpFunc ClsHF = new clsHelpFunc(OD);
            try {
                OD.FrmOM.axOman.opendevice(OD.Serial, (int)EldaTor.DEVICE_IDS.DEV_OM);
                OD.FrmOM.axOman.runmacro(77);

                OD.FrmOM.axOman.Locate(1, 0);
                string[] tisch = SplittPos.GetSumme().Split(new char[] { '|' });
                OD.OMDaten.SuTisch = tisch[1];
                OD.FrmOM.axOman.printoem(tisch[0]);
                OD.FrmOM.axOman.Locate(7, 0);
                OD.FrmOM.axOman.printoem("SPLITT");
                OD.FrmOM.axOman.Locate(15, 0);
                OD.FrmOM.axOman.printoem(tisch[1]);
                if (BonierListe.Count > 0) SortierungsListe = BonierListe;
                int z = 1;
                foreach (string data in SortierungsListe) {
                    GalvoniaTischPosition TP = new GalvoniaTischPosition(data, initar);
                    OD.FrmOM.axOman.Locate(0, z);
                    OD.FrmOM.axOman.printoem(TP.FMenge.PadLeft(6));
                    OD.FrmOM.axOman.Locate(6, z);
                    OD.FrmOM.axOman.printoem("* " + TP.FArbez);
                    OD.FrmOM.axOman.Locate(24, z);
                    OD.FrmOM.axOman.repeatsequence(10, " ");
                    OD.FrmOM.axOman.Locate(24, z);
                    if (int.Parse(TP.FMenge2) != 0)
                        OD.FrmOM.axOman.printoem(TP.FMenge2);
                    OD.FrmOM.axOman.selectfont(0);
                    z++;
                }

            }
            catch (Exception ex) {
                WriteLog.OnLogFileEvent(new object(), new LogFileArgs(ex, "ShowBonierArtikel", ex.Message, "clsSplitten"));
            }
            finally {
                getStringCounter++;
                OD.FrmOM.axOman.getstring(255, 255, 0);
                OD.FrmOM.axOman.closedevice(OD.Serial);
            }
        }

        /// <summary>
        /// Same layout as ShowBonierArtikel, but it opens the device itself and runs macro 56, the
        /// non-MB macro used by CreateMask.
        /// </summary>
        private void ShowBonierArtikelBeilagen(GalvoniaDevice OD, bool initar) {
            string sAnzahlzeilen = string.Empty;
            string sArtikel = string.Empty;
            string sMenge = string.Empty;
            string sPreis = string.Empty;
            string sArtikelbezeichnung = string.Empty;
            string sSumme = string.Empty;
            string sFunktion = string.Empty;
            List<string> SortierungsListe = new List<string>();
            clsHelpFunc ClsHF = new clsHelpFunc(OD);
            try {
                OD.FrmOM.axOman.opendevice(OD.Serial, (int)EldaTor.DEVICE_IDS.DEV_OM);
                OD.FrmOM.axOman.runmacro(56);
                OD.FrmOM.axOman.Locate(1, 0);
                string[] tisch = SplittPos.GetSumme().Split(new char[] { '|' });
                OD.OMDaten.SuTisch = tisch[1];
                OD.FrmOM.axOman.printoem(tisch[0]);
                OD.FrmOM.axOman.Locate(7, 0);
                OD.FrmOM.axOman.printoem("SPLITT");
                OD.FrmOM.axOman.Locate(15, 0);
                OD.FrmOM.axOman.printoem(tisch[1]);
                if (BonierListe.Count > 0) SortierungsListe = BonierListe;
                int z = 1;
                foreach (string data in SortierungsListe) {
                    GalvoniaTischPosition TP = new GalvoniaTischPosition(data, initar);
                    OD.FrmOM.axOman.Locate(0, z);
                    OD.FrmOM.axOman.printoem(TP.FMenge.PadLeft(6));
                    OD.FrmOM.axOman.Locate(6, z);
                    OD.FrmOM.axOman.printoem("* " + TP.FArbez);
                    OD.FrmOM.axOman.Locate(24, z);
                    OD.FrmOM.axOman.repeatsequence(10, " ");
                    OD.FrmOM.axOman.Locate(24, z);
                    if (int.Parse(TP.FMenge2) != 0)
                        OD.FrmOM.axOman.printoem(TP.FMenge2);
                    OD.FrmOM.axOman.selectfont(0);
                    z++;
                }

            }
            catch (Exception ex) {
                WriteLog.OnLogFileEvent(new object(), new LogFileArgs(ex, "ShowBonierArtikel", ex.Message, "clsSplitten"));
            }
            finally {
                getStringCounter++;
                OD.FrmOM.axOman.getstring(255, 255, 0);
                OD.FrmOM.axOman.closedevice(OD.Serial);
            }
        }

        /// <summary>
        /// Redraws only the header totals and the row at zeileIndex after a single-row shift. Stale
        /// characters are overwritten by padding and blanking, and the old text on the rest of the
        /// screen stays.
        /// </summary>
        private void RefreshSplittArtikel(GalvoniaDevice OD) {
            try {
                string sAnzahlzeilen = string.Empty;
                string sArtikel = string.Empty;
                string sMenge = string.Empty;
                string sPreis = string.Empty;
                string sArtikelbezeichnung = string.Empty;
                string sSumme = string.Empty;
                string sFunktion = string.Empty;
                List<string> SortierungsListe = new List<string>();
                clsHelpFunc ClsHF = new clsHelpFunc(OD);

                OD.FrmOM.axOman.opendevice(OD.Serial, (int)EldaTor.DEVICE_IDS.DEV_OM);

                OD.FrmOM.axOman.Locate(1, 0);
                string[] tisch = SplittPos.GetSumme().Split(new char[] { '|' });
                OD.OMDaten.SuTisch = tisch[1];
                // Padding to 5 and 7 characters overwrites longer totals left from the previous
                // draw.
                OD.FrmOM.axOman.printoem(tisch[0].PadRight(5, ' '));

                OD.FrmOM.axOman.Locate(15, 0);
                OD.FrmOM.axOman.printoem(tisch[1].PadRight(7, ' '));
                int z = zeileIndex + 1;
                string data = BonierListe[zeileIndex];
                GalvoniaTischPosition TP = new GalvoniaTischPosition(data, false);
                OD.FrmOM.axOman.Locate(0, z);
                OD.FrmOM.axOman.repeatsequence(6, " ");
                OD.FrmOM.axOman.Locate(0, z);
                // The 6-column quantity field is blanked first and stays empty when the quantity
                // is blank or 0.
                if (!string.IsNullOrEmpty(TP.FMenge.Trim())) {
                    if (int.Parse(TP.FMenge) != 0)
                        OD.FrmOM.axOman.printoem(TP.FMenge.PadLeft(6));
                }

                OD.FrmOM.axOman.Locate(24, z);
                OD.FrmOM.axOman.repeatsequence(10, " ");
                OD.FrmOM.axOman.Locate(24, z);
                if (!string.IsNullOrEmpty(TP.FMenge2.Trim())) {
                    if (int.Parse(TP.FMenge2) != 0)
                        OD.FrmOM.axOman.printoem(TP.FMenge2);
                }

                // Unlike the full redraws, a request is added only when none is pending.
                if (getStringCounter == 0) {
                    getStringCounter++;
                    OD.FrmOM.axOman.getstring(255, 255, 0);
                }
                OD.FrmOM.axOman.closedevice(OD.Serial);
            }
            catch (Exception ex) {
                WriteLog.OnLogFileEvent(new object(), new LogFileArgs(ex, "ShowBonierArtikel", ex.Message, "clsSplitten"));
            }
            return;
        }

        /// <summary>
        /// Formats the amount in field 1 of a '|' string with two decimals and the culture's
        /// separator. When field 0 is "-" it prefixes a minus; for example, "-|3" gives "-3.00" or
        /// "-3,00". Any split or parse failure returns "0,00".
        /// </summary>
        private string GetTischsumme(string data) {
            string summe = string.Empty;

            try {
                string[] temp = data.Split(new char[] { '|' });
                if (temp[0].Trim() == "-") {
                    summe = temp[0].Trim() + string.Format("{0:F}", double.Parse(temp[1].Trim()));
                }
                else summe = string.Format("{0:F}", double.Parse(temp[1].Trim()));
            }
            catch (Exception) {
                return "0,00";
            }

            return summe;
        }

        private void LeerZeilen(GalvoniaDevice OD) {
            try {
                OD.FrmOM.axOman.opendevice(OD.Serial, (int)EldaTor.DEVICE_IDS.DEV_OM);
                for (int x = 1; x <= 8; x++) {
                    OD.FrmOM.axOman.Locate(0, x);
                    OD.FrmOM.axOman.repeatsequence(80, " ");
                }
                OD.FrmOM.axOman.TouchEnable();
            }
            catch (Exception ex) {
                WriteLog.WriteLogFile(ex.Message);
            }
        }

        /// <summary>
        /// Issues one getstring unconditionally and counts it, so callers that must avoid a second
        /// request check the counter first.
        /// </summary>
        private void GetString(GalvoniaDevice OD) {
            getStringCounter++;
            OD.FrmOM.axOman.opendevice(OD.Serial, (int)EldaTor.DEVICE_IDS.DEV_OM);
            OD.FrmOM.axOman.getstring(255, 255, 0);
            OD.FrmOM.axOman.closedevice(OD.Serial);
        }

        /// <summary>
        /// When key 30 has armed the reader and the device uses one, it enables the card reader in
        /// numpad table-number mode; unlike HandleDaten, it leaves the flag set. Otherwise it shows
        /// the numpad with the given title and requests a string.
        /// </summary>
        public void ShowNumPadTischnummer(GalvoniaDevice OD, string title) {
            // NumpadEingabe für Tischnummer
            if (bActivateOrdercardReader && OD.OMDaten.UseOrdercardReader) {
                if (OD.OMDaten.UseOrdercardReader) {
                    OD.FrmOM.axOman.opendevice(OD.Serial, (int)EldaTor.DEVICE_IDS.DEV_OM);
                    int NNumPadTablenumberMode = (int)EldaTor.READER.NUMPAD | (int)EldaTor.CARD_READER_FLAGS.SELECT_TABLE_NUMBER_MODE |
                                                              (int)EldaTor.CARD_READER_FLAGS.READ_ORDER_CARD;

                    OD.FrmOM.axOman.enablecardreader(NNumPadTablenumberMode);
                    OD.FrmOM.axOman.closedevice(OD.Serial);
                }
            }
            else {
                OD.FrmOM.axOman.TouchEnable();
                OD.FrmOM.axOman.SysMode((int)EldaTor.SYSMODES.NUMPAD_MODE);
                OD.FrmOM.axOman.GetNumber((int)EldaTor.NUMPADFLAGS.NUMPAD_CLEAR, title);
                OD.FrmOM.axOman.getstring(255, 255, 0);
            }
        }

        /// <summary>
        /// Rebuilds the split state from the device data's list, discarding any earlier split, and
        /// shows its current page.
        /// </summary>
        private void BonierlisteBearbeiten(GalvoniaDaten OD) {
            SplittPos = new GalvoniaTischSplittPosition(OD.OMList, OD);
            BonierListe = SplittPos.BlaetterList;
        }

        /// <summary>
        /// Key 73 on the menu card writes the current split as a "SPLITTRE" booking list; all other
        /// keys are ignored.
        /// </summary>
        public void TouchMenuCard(GalvoniaDevice OD) {
            if (OD.OMDaten.KeyCode == 73) {
                GalvoniaFilePCOM.WriteGalvoniaFile("SPLITTRE", SplittPos.ListTischPosUmbuchen(), OD.WS);
            }
        }
    }
}
