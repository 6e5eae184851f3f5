/*
 * Runs an order window on a GalvoniaDevice's touch display. It draws the current order rows
 * (BonierListe, each a '|'-separated string) through the device's axOman control. It turns touch
 * keys, digit entry, numpad results and incoming data into commands written with
 * GalvoniaFilePCOM.WriteGalvoniaFile. CreateMask takes the new list from OMDaten, redraws only the
 * rows that changed where it can, and starts an optional one-minute inactivity timer.
 * TouchButtonPressed, HandleDaten, NumpadClosed and TouchMenuCard then read and update shared
 * fields: the selected row, pending numpad modes, digit buffers and the redraw counter
 * oldCountOfList. Many paths end by re-arming device input with getstring, which is skipped while
 * bonsvorhanden is true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using EldaTor;
using System.Timers;

namespace KassePelrivexGalvonia
{
    /// <summary>
    /// Implements IGalvoniaState for the order window. Every field below lives as long as the
    /// instance and ReturnState hands back this same object, so selection, buffers and flags carry
    /// over between calls and between activations of the window.
    /// </summary>
    public class clsBonierfenster: IGalvoniaState
    {
        /// <summary>
        /// Device given to the constructor. The timer handler, ButtonUpDown, ShowArtikelListe and
        /// parts of ShowBonierArtikel and TouchMenuCard read it, while the other methods work on
        /// the OD argument they receive.
        /// </summary>
        GalvoniaDevice _OD;

        //bits for touch button
        int TB_EXT_MOD = 32; //100000
        int TB_AUTOMODE = 128; //10000000
        /// <summary>
        /// Only TB_MOD_DISABLE and TB_MOD_RESET are combined in this class: 64 + 16 = 80 is the
        /// mode passed to TouchButton for the table and retransmit buttons. Each value is a single
        /// bit, so adding them gives the same result as OR-ing them.
        /// </summary>
        int TB_MOD_DISABLE = 64; //1000000 
        int TB_MOD_ENTER = 8; //1000
        int TB_MOD_RESET = 16; //10000
        int TB_MOD_MACRO = 2; //10

        /// <summary>
        /// False means the next CreateMask runs macro 50 and resets the view state (highlight,
        /// drawn-row count, first-button flag). It is cleared whenever the window hands control
        /// elsewhere: a command is sent, the timer expires, a message box is shown or an exception
        /// is caught.
        /// </summary>
        public bool BonierfensterAktiv = false;
        /// <summary>
        /// Set after a message-box or dialog-box request has been answered.
        /// </summary>
        public bool NeedGetString = false;
        public bool ZimmerButtonAnzeigen = false;
        /// <summary>
        /// While true, GetString and GetStringAndTouchEnable return at once and ShowBonierArtikel
        /// skips its getstring, so the device is not put into input mode. CreateMask sets it when
        /// ListBonierung has entries. HandleDaten sets it from how many pending items remain.
        /// </summary>
        public bool bonsvorhanden = false;
        /// <summary>
        /// Rows shown on the display, top row first, as '|'-separated fields. Field 0 is sent as
        /// the row key in STORNO and paging commands, field 1 holds "-" for negative rows, field 2
        /// the quantity, field 6 a flag compared with "J" and "B", field 9 a position and field 11
        /// the sort quantity. It refers to the same List object as OMDaten.OMList.
        /// </summary>
        public List<string> BonierListe;
        /// <summary>
        /// Numpad and text modes. Each flag is set by a SHOW-* command in HandleDaten, or by the
        /// fax path, and is read and cleared when the result arrives in NumpadClosed or
        /// TouchButtonPressed.
        /// </summary>
        bool bPreiseingabe = false;
        bool bMengeStorno = false;
        bool bMengeBeilage = false;
        bool bArtikeltext = false;
        bool bIsFaxBeilage = false;

        /// <summary>
        /// Selected row, 0-based. Row keys set it as key minus 101, 111 or 121, a storno sets it to
        /// -1, and ShowBonierArtikel leaves it at the last row it drew. zeileIndexOld keeps a
        /// fallback row for the +/- keys and for the side-dish checks.
        /// </summary>
        int zeileIndex = -1;
        int zeileIndexOld = -1;
        /// <summary>
        /// Quantity typed on the numpad for the selected row; NumpadClosed parses it and writes it
        /// back through GalvoniaBonierung.
        /// </summary>
        int addmenge = 0;
        /// <summary>
        /// The table and retransmit buttons are drawn only while this is false. CreateMask resets
        /// it when the window is reactivated, so those buttons are drawn once per activation.
        /// </summary>
        bool firstButton = false;

        /// <summary>
        /// Marks a storno that came from the menu card (ZIFFER "STORNO"). When no row can be
        /// cancelled, TouchMenuCard then re-arms with ActivateAndGetStringAfterClosingList instead
        /// of GetString.
        /// </summary>
        bool StornoByMenuCard = false;

        /// <summary>
        /// Digit-entry buffers. Nummerneingabe holds up to five typed characters, NummerMenge the
        /// quantity captured by "*", and showNumbers the text drawn at (10, 0). Example: keys 3, *,
        /// 1, 2, OK give NummerMenge "3" and Nummerneingabe "12", and OK books item "00012" with
        /// quantity 3.
        /// </summary>
        string Nummerneingabe = String.Empty;
        string NummerMenge = String.Empty;
        string artikeltext = String.Empty;
        string showNumbers = String.Empty;

        /// <summary>
        /// Number of rows already on screen. ShowBonierArtikel starts drawing at this index, so
        /// when the list grows from 5 to 6 rows only the sixth row is drawn. The value 9, set after
        /// paging an 8-row list, is larger than any list reaching that test and forces a full
        /// redraw.
        /// </summary>
        int oldCountOfList = 0;
        /// <summary>
        /// True while ShowBonierArtikel holds the device open. ShowZeileInvers, when called from
        /// inside it, then neither opens nor closes the device.
        /// </summary>
        bool openDevice = false;
        /// <summary>
        /// Set by the ZIFFER "+" and "-" keys. After the redraw, ShowBonierArtikel puts zeileIndex
        /// back to zeileIndexOld, so the changed row stays selected rather than the last drawn row.
        /// It is cleared at the end of that redraw or when a quantity reaches zero.
        /// </summary>
        bool plusMinusButton = false;
        /// <summary>
        /// Set by ButtonUpDown. With an 8-row list, the next ShowBonierArtikel sets oldCountOfList
        /// to 9, which forces a full redraw.
        /// </summary>
        bool pageup = false;
        /// <summary>
        /// Highlight tracking. toggleline inverts a line each time it is called, so the previously
        /// highlighted row (oldInversedIndex) has to be toggled back before another row is
        /// highlighted. deleteInversed asks ShowZeileInvers only to remove the highlight.
        /// </summary>
        bool inversed = false;
        bool deleteInversed = false;
        int oldInversedIndex = -1;
        /// <summary>
        /// Set by BonierlisteGetPosArtikel: field 9 of the last row when it parses to a number
        /// above zero, otherwise field 0.
        /// </summary>
        public String posOfArtikel = string.Empty;
        /// <summary>
        /// Set when a row is tapped while TiposHauptBeilageIndex is pending. For the next
        /// CheckBeilageNachSparten, zeileIndex is used as the main row instead of the last list
        /// row.
        /// </summary>
        bool preArSelected = false;

        /// <summary>
        /// The timer ticks once a second while it is enabled. vglDateTime is the start of the
        /// inactivity minute, and GetString, GetStringAndTouchEnable, ActivateTouchDisplay and
        /// ActivateAndGetStringAfterClosingList reset it, so each re-armed input restarts the
        /// minute.
        /// </summary>
        System.Timers.Timer _timer = null;
        System.DateTime vglDateTime;

        /// <summary>
        /// Forces the next ShowBonierArtikel to clear and redraw from row 0. It is set from
        /// OMDaten.RefreshBonierListe, by R-RETR, by a side-dish booking, by
        /// BonierlisteGetPosArtikel and after drawing a list of 8 or more rows.
        /// </summary>
        bool refreshBonierListe = false;


        /// <summary>
        /// Only stores the device; BonierListe stays null until CreateMask or
        /// BonierlisteGetPosArtikel assigns it.
        /// </summary>
        public clsBonierfenster(GalvoniaDevice OD)
        {
            _OD = OD;
        }

        /// <summary>
        /// Calls clsHelpFunc.InitOM and clears BonierfensterAktiv, so the next CreateMask runs the
        /// full activation path.
        /// </summary>
        public void PowerOn(GalvoniaDevice OD)
        {
            clsHelpFunc.InitOM(OD);
            BonierfensterAktiv = false;
        }

        /// <summary>
        /// Only writes the device state to the log.
        /// </summary>
        public void PowerOff(GalvoniaDevice OD)
        {
            WriteLog.WriteLogFile("POWER OFF", OD.GetState());
        }

        /// <summary>
        /// Order matters. The refresh request is copied before OMDaten's flag is cleared, and
        /// BonierlisteBearbeiten compares the old and new list to set oldCountOfList before
        /// ShowBonierArtikel draws from that index. The device is opened before the activation
        /// macro runs; the list is then drawn, and the inactivity timer is started last.
        /// </summary>
        public void CreateMask(GalvoniaDevice OD)
        {
            try
            {
                clsVariablen.setGetStringInMessageBox = false;
                // OMDaten's refresh flag is one-shot: its value moves into the local field and is
                // cleared, so it forces only the next redraw.
                if(_OD.OMDaten.RefreshBonierListe)
                    refreshBonierListe = true;

                _OD.OMDaten.RefreshBonierListe = false;

                BonierlisteBearbeiten(OD.OMDaten);
                
                OD.FrmOM.axOman.opendevice(OD.Serial, 16);
                    // First draw after the window was inactive: macro 50 runs, the highlight flag
                    // is cleared, oldCountOfList = 0 makes every row redraw, and firstButton =
                    // false redraws the table button. zeileIndexOld keeps the current selection.
                    if (!BonierfensterAktiv)
                    {
                        OD.FrmOM.axOman.runmacro(50);
                        BonierfensterAktiv = true;
                        inversed = false;
                        oldCountOfList = 0;
                        zeileIndexOld = zeileIndex;
                        firstButton = false;
                    }                    
                // Pending items set bonsvorhanden, which makes ShowBonierArtikel and GetString
                // skip getstring. An empty or null list does not reset it here.
                if (OD.OMDaten.ListBonierung != null)
                {
                    if (OD.OMDaten.ListBonierung.Count > 0)
                    {
                        bonsvorhanden = true;
                    }
                }

                ShowBonierArtikel(OD);

                // The timer is created once and reused. Each CreateMask re-enables it and resets
                // vglDateTime, so the minute counts from the last redraw or re-armed input. With a
                // 1000 ms interval, leaving happens between 60 and about 61 seconds later.
                if (OD.OMDaten.TischNachEinerMinuteVerlassen)
                {
                    if (_timer == null)
                    {
                        _timer = new System.Timers.Timer();
                        _timer.Interval = 1000;
                        _timer.Elapsed += new System.Timers.ElapsedEventHandler(_timer_Elapsed);
                    }
                    _timer.Enabled= true;
                    _timer.Start();
                    vglDateTime = System.DateTime.Now;
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so the display may be left partly drawn and
                // BonierfensterAktiv unchanged.
                WriteLog.OnLogFileEvent(new object(), new LogFileArgs(ex, "CreateMask", ex.Message, "clsBonierfenster"));
            }
        }

        /// <summary>
        /// Raised by System.Timers.Timer on a pool thread, since no SynchronizingObject is set.
        /// Once 60 seconds have passed since vglDateTime, it sends T-TI with no table number, marks
        /// the window inactive, stops the timer, then opens the device, calls Poff(1) and closes
        /// it.
        /// </summary>
        void _timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (_OD.OMDaten.TischNachEinerMinuteVerlassen)
            {
                if (_timer != null)
                {
                    // Example: if vglDateTime was last reset at second 40, ticks up to second 99
                    // see less than 60 seconds, and the first tick at second 100 or later leaves
                    // the table.
                    if ((System.DateTime.Now - vglDateTime).TotalSeconds >= 60)
                    {
                        GalvoniaFilePCOM.WriteGalvoniaFile("T-TI", _OD.WS);
                        BonierfensterAktiv = false;
                        _timer.Stop();
                        _timer.Enabled = false;
                        _OD.FrmOM.axOman.opendevice(_OD.Serial, 16);
                        _OD.FrmOM.axOman.Poff(1);
                        _OD.FrmOM.axOman.closedevice(_OD.Serial);
                    }
                }
            }
        }

        /// <summary>
        /// Forwards OMDaten.MSGBoxDaten as the answer and sets NeedGetString.
        /// </summary>
        public void KasseAnforderungMBOX(GalvoniaDevice OD)
        {
            GalvoniaFilePCOM.WriteGalvoniaFile(OD.OMDaten.MSGBoxDaten, OD.WS);
            NeedGetString = true;
        }

        /// <summary>
        /// Answers a dialog-box request with "OK" and sets NeedGetString.
        /// </summary>
        public void KasseAnforderungDBOX(GalvoniaDevice OD)
        {
            GalvoniaFilePCOM.WriteGalvoniaFile("OK", OD.WS);
            NeedGetString = true;
        }

        /// <summary>
        /// setGetStringInMessageBox is set by the SPLIT, ZOOM and BON keys. It chooses the message
        /// box with text input and is cleared after use; CreateMask and HandleDaten also clear it.
        /// The window is marked inactive, so the next CreateMask reactivates it fully.
        /// </summary>
        public void KasseSetMBOX(GalvoniaDevice OD)
        {
            if (clsVariablen.setGetStringInMessageBox)
            {
                clsHelpFunc.ShowMessageWithGetString(OD);
                clsVariablen.setGetStringInMessageBox = false;
            }
            else
            {
                clsHelpFunc.ShowMessageBox(OD);
            }
            BonierfensterAktiv = false;
        }

        /// <summary>
        /// Stops the timer only when the leave-after-a-minute option is on. The timer object is
        /// kept, and CreateMask starts it again.
        /// </summary>
        private void StopTimer(GalvoniaDevice OD)
        {
            if (_OD.OMDaten.TischNachEinerMinuteVerlassen)
            {
                if (_timer != null)
                {
                    _timer.Stop();
                    _timer.Enabled = false;
                }
            }
        }

        /// <summary>
        /// Handles a touch key in OMDaten.KeyCode. Pending article-text entry takes every key
        /// first, then a pending fax side dish answers any key with OK, then row keys 101–129, then
        /// function keys. Keys 110 and 120 fall inside the row range but match no branch, and match
        /// no function key either.
        /// </summary>
        public void TouchButtonPressed(GalvoniaDevice OD)
        {
            try
            {
                #region ARTIKELTEXT
                // Article-text mode: ENTER (17) sends "OK" with the collected text plus "|",
                // reactivates the touch display and marks the window inactive. Codes 30 to 90 are
                // appended as the character with that code (65 gives "A", 48 gives "0"). Other
                // keys are ignored without re-arming input.
                if (bArtikeltext)
                {
                    if (OD.OMDaten.KeyCode == 17)//ENTER
                    {
                        bArtikeltext = false;
                        GalvoniaFilePCOM.WriteGalvoniaFile("OK", artikeltext + "|", OD.WS);
                        ActivateTouchDisplay(OD);
                        BonierfensterAktiv = false;
                        return;
                    }
                    if (OD.OMDaten.KeyCode >= 30 && OD.OMDaten.KeyCode <= 90)
                    {
                        artikeltext += Convert.ToChar(OD.OMDaten.KeyCode);
                        return;
                    }
                    return;
                }
                #endregion

                #region BEILAGENFAX
                // Any key while a fax side dish is pending clears both fax flags and answers "OK".
                if (OD.OMDaten.IsFAxBeilage)
                {
                    OD.OMDaten.IsFAxBeilage = false;
                    OD.OMDaten.IsFaxAktiv = false;
                    GalvoniaFilePCOM.WriteGalvoniaFile("OK", OD.WS);
                    return;
                }
                #endregion

                #region BONIERLISTE
                if (OD.OMDaten.KeyCode > 100 && OD.OMDaten.KeyCode < 130)
                {
                    // Keys 101–109 select row key-101 (103 gives row 2) and change its quantity by
                    // one. With Bonsortierung, MENGE_KOMPLETT or NONE adds one, MENGE_KORREKTUR
                    // subtracts one unless field 6 is "J" or "B", and other types only re-arm
                    // input. Without Bonsortierung, MENGE_KORREKTUR follows the same subtract rule
                    // and every other type adds one.
                    if (OD.OMDaten.KeyCode > 100 && OD.OMDaten.KeyCode < 110)
                    {

                        zeileIndex = OD.OMDaten.KeyCode - 101;

                        // With 3 rows, key 105 gives index 4, which is past the last index 2, so
                        // input is only re-armed.
                        if (BonierListe.Count > 0 && zeileIndex <= BonierListe.Count - 1)
                        {
                            if (OD.OMDaten.Bonsortierung) //Bonsortierung aktiv
                            {
                                if (OD.OMDaten.TouchTypes == TOUCH_TYPES.MENGE_KOMPLETT || OD.OMDaten.TouchTypes == TOUCH_TYPES.NONE)
                                {
                                    String[] bontemp = BonierListe[zeileIndex].Split('|');
                                    AddMengeToBonierung(zeileIndex, OD);
                                }
                                else if (OD.OMDaten.TouchTypes == TOUCH_TYPES.MENGE_KORREKTUR)
                                {
                                    String[] s = BonierListe[zeileIndex].Split('|');
                                    // Field 6 is read after Trim here. A row with fewer than seven
                                    // fields throws; the outer catch logs it, re-arms input and
                                    // marks the window inactive.
                                    if (s[6].Trim() != "J" && s[6].Trim() != "B")
                                        SubtractMengeFromBonierung(zeileIndex, OD);
                                    else
                                    {
                                        GetString(OD);
                                    }
                                }
                                else
                                    GetString(OD);
                            }
                            else //Bonsortierung nicht aktiv
                            {
                                if (OD.OMDaten.TouchTypes == TOUCH_TYPES.MENGE_KORREKTUR)
                                {
                                    String[] s = BonierListe[zeileIndex].Split('|');
                                    if (s[6].Trim() != "J" && s[6].Trim() != "B")
                                        SubtractMengeFromBonierung(zeileIndex, OD);
                                    else
                                    {
                                        GetString(OD);
                                    }
                                }
                                else
                                {
                                    String[] s = BonierListe[zeileIndex].Split('|');
                                    AddMengeToBonierung(zeileIndex, OD);
                                }
                            }
                            
                        }
                        else
                        { GetString(OD); }
                        return;
                    }
                    // Keys 121–129 select row key-121 and change the row's sort quantity (field
                    // 11) through SubtractAddMengeFromBonsortierung. This only happens with
                    // Bonsortierung on and field 6 neither "J" nor "B": MENGE_KOMPLETT or NONE
                    // adds one, MENGE_KORREKTUR subtracts one, and everything else re-arms input.
                    if (OD.OMDaten.KeyCode > 120 && OD.OMDaten.KeyCode < 130)
                    {
                        zeileIndex = OD.OMDaten.KeyCode - 121;
                        if (BonierListe.Count > 0 && zeileIndex <= BonierListe.Count - 1)
                        {
                            if (OD.OMDaten.Bonsortierung)
                            {
                                String[] s = BonierListe[zeileIndex].Split('|');
                                if (s[6].Trim() != "J" && s[6].Trim() != "B")
                                {
                                    if (OD.OMDaten.TouchTypes == TOUCH_TYPES.MENGE_KOMPLETT || OD.OMDaten.TouchTypes == TOUCH_TYPES.NONE)
                                    {
                                        SubtractAddMengeFromBonsortierung(zeileIndex, OD, false);
                                    }
                                    else
                                    {
                                        if (OD.OMDaten.TouchTypes == TOUCH_TYPES.MENGE_KORREKTUR)
                                        {
                                            SubtractAddMengeFromBonsortierung(zeileIndex, OD, true);
                                        }
                                        else
                                            GetString(OD);
                                    }
                                }
                                else
                                    GetString(OD);
                            }
                            else
                            {
                                GetString(OD);
                            }
                        }
                        else
                        { GetString(OD); }
                        return;
                    }
                    // Keys 111–119 select row key-111. PREIS opens numpad macro 86, STORNO cancels
                    // the row, and every other touch type highlights the row.
                    if (OD.OMDaten.KeyCode > 110 && OD.OMDaten.KeyCode < 120)
                    {
                        zeileIndex = OD.OMDaten.KeyCode - 111;
                        if (OD.OMDaten.TouchTypes == TOUCH_TYPES.PREIS)
                        {
                            if (BonierListe.Count > 0 && zeileIndex <=  BonierListe.Count-1)
                            {
                                String[] s = BonierListe[zeileIndex].Split('|');
                                
                                // No mode flag is set before the numpad opens, so NumpadClosed
                                // takes its plain-number branch and books the typed value as the
                                // new quantity of row zeileIndex.
                                ShowNumPadMenge(OD, 86);
                            }
                            else
                            { GetString(OD); }
                            return;
                        }
                        if (OD.OMDaten.TouchTypes == TOUCH_TYPES.STORNO)
                        {
                            if (BonierListe.Count > 0 && zeileIndex <= BonierListe.Count - 1)
                            {                                
                                if (zeileIndex >= 0 && zeileIndex <= 8)
                                {
                                    if ( BonierListe.Count > 0)
                                    {
                                        String[] bongetrankshw = BonierListe[0].Split('|');
                                        String[] s = BonierListe[zeileIndex].Split('|');
                                        // The STORNO payload is the selected row's field 0, then
                                        // "|", then the first row's field 0, both trimmed.
                                        // Example: "00012" and "00007" give "00012|00007".
                                        String temp = s[0].Trim() + "|" + bongetrankshw[0].Trim();
                                        GalvoniaFilePCOM.WriteGalvoniaFile("STORNO", temp, OD.WS);
                                        zeileIndex = -1;
                                    }
                                }
                            }
                            else
                            { GetString(OD); }
                            return;
                        }
                        else
                        {
                            zeileIndex = OD.OMDaten.KeyCode - 111;

                            // A pending main-row index is consumed here: the tap sets
                            // preArSelected so the next CheckBeilageNachSparten takes this row as
                            // the main row.
                            if (OD.OMDaten.TiposHauptBeilageIndex >= 0)
                            {
                                preArSelected = true;
                                OD.OMDaten.TiposHauptBeilageIndex = -1;
                            }

                            // The tapped row becomes the fallback for the +/- keys.
                            // ShowZeileInvers moves the highlight to it and, with true, re-arms
                            // input.
                            zeileIndexOld = zeileIndex;
                            ShowZeileInvers(OD, true);

                            return;
                        }
                    }
                }
                // Key 28 leaves the table. With typed digits it sends them left-padded to 16 zeros
                // and stores them as Tischnummer: "1205" gives "0000000000001205" and 1205, which
                // ShowBonierArtikel shows as "T" plus 12.05 in the current culture. Without digits
                // it sends T-TI alone.
                if (OD.OMDaten.KeyCode == 28)//TB_NA_LIST (T-)
                {
                    if (Nummerneingabe.Length > 0)
                    {
                        GalvoniaFilePCOM.WriteGalvoniaFile("T-TI", Nummerneingabe.PadLeft(16,'0'), OD.WS);
                        OD.OMDaten.Tischnummer = long.Parse(Nummerneingabe);
                        Nummerneingabe = string.Empty;
                        showNumbers = string.Empty;
                    }
                    else
                    {
                        GalvoniaFilePCOM.WriteGalvoniaFile("T-TI", OD.WS);
                    }
                    BonierfensterAktiv = false;
                    StopTimer(OD);
                }
                // Key 29 sends SPLITT, and keys 31 and 30 below send ZOOM and BON in the same way:
                // with rows, the message box is asked to collect text and the window is left. With
                // an empty list, touch and input are re-enabled instead. ZOOM leaves the timer
                // running, while SPLIT and BON stop it.
                if (OD.OMDaten.KeyCode == 29)//SPL_BTN_SPLIT
                {
                    if (BonierListe.Count > 0)
                    {
                        clsVariablen.setGetStringInMessageBox = true;
                        GalvoniaFilePCOM.WriteGalvoniaFile("SPLITT", OD.WS);
                        BonierfensterAktiv = false;
                        StopTimer(OD);
                    }
                    else
                        GetStringAndTouchEnable(OD);
                }
                if (OD.OMDaten.KeyCode == 31)//SPL_BTN_ZOOM (ZOOM)
                {
                    if (BonierListe.Count > 0)
                    {
                        clsVariablen.setGetStringInMessageBox = true;
                        GalvoniaFilePCOM.WriteGalvoniaFile("ZOOM", OD.WS);
                        BonierfensterAktiv = false;
                    }
                    else
                       GetStringAndTouchEnable(OD);
                }
                // R-RETR also sets refreshBonierListe, so the next CreateMask redraws every row.
                if (OD.OMDaten.KeyCode == 25)//TB_RETRANSMIT (R-RETR)
                {
                    GalvoniaFilePCOM.WriteGalvoniaFile("R-RETR", OD.WS);
                    refreshBonierListe = true;
                    BonierfensterAktiv = false;
                }
                if (OD.OMDaten.KeyCode == 30)//SPL_BTN_BON
                {
                    if (BonierListe.Count > 0)
                    {
                        clsVariablen.setGetStringInMessageBox = true;
                        GalvoniaFilePCOM.WriteGalvoniaFile("BON", OD.WS);
                        BonierfensterAktiv = false;
                        StopTimer(OD);
                    }
                    else
                        GetStringAndTouchEnable(OD);
                    return;
                }
                // Paging sends the key of the first or last row; see ButtonUpDown for the cases
                // that only re-arm.
                if (OD.OMDaten.KeyCode == 26)//PGUP
                {
                    ButtonUpDown("PGUP");
                }
                if (OD.OMDaten.KeyCode == 27)//PGDN
                {
                    ButtonUpDown("PGDN");
                }

                if (OD.OMDaten.KeyCode == 72)//Rechner
                {
                    ShowCalculator(OD);
                    GetString(OD);
                }
                if (OD.OMDaten.KeyCode == 1)//ESCAPE
                {
                    GetString(OD);
                }
                // Key 14 cancels the selected row with the same payload as the STORNO touch type,
                // clears the selection and marks the window inactive. A selection outside 0..8 or
                // an empty list re-arms input.
                if (OD.OMDaten.KeyCode == 14)//STORNEN
                {
                    if (zeileIndex >= 0 && zeileIndex <= 8 && BonierListe.Count > 0)
                    {
                        if (BonierListe.Count > 0 && zeileIndex <= BonierListe.Count - 1)
                        {
                            String[] bongetrankshw = BonierListe[0].Split('|');
                            String[] s = BonierListe[zeileIndex].Split('|');
                            String temp = s[0].Trim() + "|" + bongetrankshw[0].Trim();
                            GalvoniaFilePCOM.WriteGalvoniaFile("STORNO", temp, OD.WS);
                            zeileIndex = -1;
                            BonierfensterAktiv = false;
                        }
                    }
                    else
                        GetString(OD);
                } 
                #endregion
            }
            catch (Exception ex)
            {
                // Any exception in the dispatcher is logged, input is re-armed and the window is
                // marked inactive.
                WriteLog.OnLogFileEvent(new object(), new LogFileArgs(ex, "TouchButtonPressed", ex.Message, "clsBonierfenster"));
                GetString(OD);
                BonierfensterAktiv = false;
            }
        }

        /// <summary>
        /// Receives the numpad result in OMDaten.Daten. The mode flags are checked before the
        /// value. A side-dish or storno quantity is answered even when the result is empty.
        /// Otherwise a non-empty result is a price when bPreiseingabe is set, or else a new
        /// quantity for the selected row.
        /// </summary>
        public void NumpadClosed(GalvoniaDevice OD)
        {
            try
            {
                #region MENGE UND PREIS ZURÜCK ÜBERMITTELN
                if (OD.OMDaten.Daten != string.Empty || bMengeStorno || bMengeBeilage)
                {
                    #region MENGE BEILAGE
                    // Side-dish quantity: empty sends "C", a number is sent as four digits (7
                    // gives "0007|"), and text that does not parse sends "C" with "0000|". The
                    // flag is cleared first, so every outcome ends the mode.
                    if (bMengeBeilage)
                    {
                        Int32 m = 0;
                        bMengeBeilage = false;
                        if (OD.OMDaten.Daten == string.Empty)
                        {
                            GalvoniaFilePCOM.WriteGalvoniaFile("C", OD.WS);
                            return;
                        }
                        else
                        {
                            if (Int32.TryParse(OD.OMDaten.Daten, out m))
                            {
                                GalvoniaFilePCOM.WriteGalvoniaFile("OK", String.Format("{0:D4}", m) + "|", OD.WS);
                                return;
                            }
                            else
                                GalvoniaFilePCOM.WriteGalvoniaFile("C", String.Format("{0:D4}", 0) + "|", OD.WS);
                        }
                        return;
                    }
                    #endregion

                    #region MENGE STORNO
                    // Storno quantity: a number above OMDaten.IMengeStorno, or text that does not
                    // parse, is answered "OK" with "0000|". Otherwise the number is sent as four
                    // digits, so 2 with a limit of 5 gives "0002|". An empty result sends "C".
                    if (bMengeStorno)
                    {
                        Int32 m = 0;
                        bMengeStorno = false;
                        if (OD.OMDaten.Daten == string.Empty)
                        {
                            GalvoniaFilePCOM.WriteGalvoniaFile("C", OD.WS);
                        }
                        else
                        {
                            if (Int32.TryParse(OD.OMDaten.Daten, out m))
                            {
                                if (m > OD.OMDaten.IMengeStorno)
                                {
                                    GalvoniaFilePCOM.WriteGalvoniaFile("OK", String.Format("{0:D4}", 0) + "|", OD.WS);
                                }
                                else
                                    GalvoniaFilePCOM.WriteGalvoniaFile("OK", String.Format("{0:D4}", m) + "|", OD.WS);
                            }
                            else
                                GalvoniaFilePCOM.WriteGalvoniaFile("OK", String.Format("{0:D4}", 0) + "|", OD.WS);
                        }
                    }
                    #endregion
                    else
                    {
                        if (bMengeBeilage)
                        {
                            bMengeBeilage = false;
                            GalvoniaFilePCOM.WriteGalvoniaFile("C", OD.WS);
                            return;
                        }
                        // Price: with the Swiss setting, commas become dots before double.Parse,
                        // which uses the current culture. The value is multiplied by 100, rounded
                        // to two decimals and cast to int, which drops any fraction left. So
                        // 12.345 becomes 1234.5 and then 1234. The cents are padded to seven
                        // digits ("0001234|").
                        if (bPreiseingabe)
                        {
                            if (clsVariablen.schweiz)
                            {
                                OD.OMDaten.Daten = OD.OMDaten.Daten.Replace(',', '.');
                            }
                            double d = double.Parse(OD.OMDaten.Daten);
                            Int32 price = (int)Math.Round((d * 100), 2);
                            bPreiseingabe = false;
                            GalvoniaFilePCOM.WriteGalvoniaFile("OK", String.Format("{0:D}", price.ToString().PadLeft(7, '0')) + "|", OD.WS);
                        }
                        else
                        {
                            try
                            {
                                // Plain number: becomes the quantity of row zeileIndex.
                                // Tipos1Zeile is set to the first row's key before
                                // GalvoniaBonierung writes the row. A value that does not parse,
                                // or a selection outside the list, ends in the inner catch, which
                                // re-arms input.
                                addmenge = int.Parse(OD.OMDaten.Daten);
                                String[] s = BonierListe[zeileIndex].Split('|');
                                OD.OMDaten.Tipos1Zeile = BonierListe[0].Split('|')[0];
                                GalvoniaBonierung w = new GalvoniaBonierung(zeileIndex, addmenge, BonierListe);
                                w.WriteBonierungToFileFromDisplay(OD);
                            }
                            catch (Exception)
                            {
                                GetString(OD);
                            }
                        }
                    }
                }
                else
                {
                    if (bMengeStorno)
                    {
                        bPreiseingabe = false;
                        GalvoniaFilePCOM.WriteGalvoniaFile("C", OD.WS);
                    }
                    else
                    {
                        // Empty result without a side-dish or storno mode: a pending price entry
                        // is cancelled with "C" and the mode cleared; otherwise input is re-armed.
                        if (bPreiseingabe)
                        {
                            bPreiseingabe = false;
                            GalvoniaFilePCOM.WriteGalvoniaFile("C", OD.WS);
                        }
                        else
                        {
                            GetString(OD);
                        }
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                WriteLog.OnLogFileEvent(new object(), new LogFileArgs(ex, "NumpadClosed", ex.Message, "clsBonierfenster"));
            }
        }

        /// <summary>
        /// Flushes the keyboard and runs macro 103. The device is closed in finally, even when a
        /// call fails.
        /// </summary>
        private void ShowFax(GalvoniaDevice OD)
        {
            try
            {
                OD.FrmOM.axOman.opendevice(OD.Serial, 16);
                OD.FrmOM.axOman.flushkeyboard();
                OD.FrmOM.axOman.runmacro(103);
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile("ShowFax " + ex.Message);
            }
            finally
            {
                OD.FrmOM.axOman.closedevice(OD.Serial);
            }
        }

        /// <summary>
        /// Handles incoming data in OMDaten.Daten and Daten2. Named commands are checked first,
        /// then single ZIFFER keys for digit entry and the menu card, then the pending
        /// ListBonierung items. The finally block clears Daten and Daten2 on every path, so each
        /// call consumes them.
        /// </summary>
        public void HandleDaten(GalvoniaDevice OD)
        {
            // Set by the "C" and "*" keys so the digit-append step at the end of the ZIFFER block
            // does not add those characters to the number.
            bool skiptsl = false;
            clsVariablen.setGetStringInMessageBox = false;
            // Any incoming data ends article-text entry, so TouchButtonPressed stops collecting
            // characters.
            if (bArtikeltext)
                bArtikeltext = false;

            try
            {
                if (OD.OMDaten.Daten == "GETPOSOFARTIKEL")
                {
                    OD.OMDaten.Daten = string.Empty;
                    BonierlisteGetPosArtikel(OD.OMDaten);
                    return;
                }
                #region SPEZIALKARTE
                // Key 99 only reactivates the display and re-arms input; KeyCode is reset so it is
                // not handled twice.
                if (OD.OMDaten.KeyCode == 99)
                {
                    OD.OMDaten.KeyCode = 0;
                    ActivateAndGetStringAfterClosingList(OD);
                    return;
                }

                // KARTE opens the card named in Daten2 on the device. Except for "BEIL", that name
                // is stored as OMKartenZuOrdnung. The device is opened here because
                // ShowArtikelListe does not open it.
                if (OD.OMDaten.Daten == "KARTE")
                {
                    OD.FrmOM.axOman.opendevice(OD.Serial, 16);
                    ShowArtikelListe(OD.OMDaten.Daten2);
                    if (OD.OMDaten.Daten2 != "BEIL")
                        OD.OMDaten.OMKartenZuOrdnung = OD.OMDaten.Daten2;
                    OD.OMDaten.Daten = string.Empty;
                    OD.OMDaten.Daten2 = string.Empty;
                    OD.FrmOM.axOman.closedevice(OD.Serial);
                    return;
                }
                #endregion

                #region PREISEINGABE
                // The three SHOW-* numpad commands set the mode that NumpadClosed reads and open
                // the numpad: macro 87 for price and side-dish quantity, macro 86 for storno
                // quantity.
                if (OD.OMDaten.Daten == "SHOW-PREIS")
                {
                    bPreiseingabe = true;
                    ShowNumPadMenge(OD, 87);
                    return;
                }
                #endregion

                #region MENGESTORNO
                if (OD.OMDaten.Daten == "SHOW-MENGESTORNO")
                {
                    bMengeStorno = true;
                    ShowNumPadMenge(OD, 86);
                    return;
                }
                #endregion

                #region ARTIKELTEXT
                // Prepares text entry with macros 66 and 69–71, records the last card as the last
                // group and empties the text buffer. From then on, TouchButtonPressed collects
                // keys until ENTER.
                if (OD.OMDaten.Daten == "SHOW-ARTEXT")
                {
                    OD.FrmOM.axOman.opendevice(OD.Serial, 16);
                    OD.FrmOM.axOman.flushkeyboard();
                    OD.FrmOM.axOman.runmacro(66);
                    OD.FrmOM.axOman.runmacro(69);
                    OD.FrmOM.axOman.runmacro(70);
                    OD.FrmOM.axOman.runmacro(71);
                    OD.FrmOM.axOman.closedevice(OD.Serial);
                    OD.OMDaten.OmLetzteWarengruppe = clsVariablen.OMLetzteKarte;
                    OD.OMDaten.Daten = string.Empty;
                    artikeltext = string.Empty;

                    bArtikeltext = true;
                    return;
                }
                #endregion

                #region MENGE BEILAGE
                if (OD.OMDaten.Daten == "SHOW-MENGEBEILAGE")
                {
                    bMengeBeilage = true;
                    ShowNumPadMenge(OD, 87);
                    return;
                }
                #endregion

                #region BEILAGEN FAX
                // Stores the fax side-dish name from Daten2, marks it pending and shows the fax
                // screen. The next touch key answers it in TouchButtonPressed.
                if (OD.OMDaten.Daten == "SHOW-FAX")
                {
                    OD.OMDaten.FileFaxBeilage = OD.OMDaten.Daten2.Trim();
                    OD.OMDaten.IsFAxBeilage = true;
                    ShowFax(OD);
                    OD.OMDaten.OmLetzteWarengruppe = clsVariablen.OMLetzteKarte;
                    OD.OMDaten.Daten = string.Empty;
                    artikeltext = string.Empty;
                    return;
                }
                #endregion

                #region ZIFFER
                // ZIFFER carries one key in Daten2. Digits build the item number, "+" and "-"
                // either change the sign of the typed number or change the selected row by one,
                // and word keys send commands or open other screens.
                if (OD.OMDaten.Daten == "ZIFFER")
                {
                    // With digits typed, "+" removes a leading "-" ("-12" becomes "12") and
                    // redraws the number. Without digits, it adds one to the selected row.
                    if (OD.OMDaten.Daten2 == "+")
                    {
                        if (Nummerneingabe.Length > 0)
                        {
                            if (Nummerneingabe.Contains("-"))
                            {
                                DeleteNummerOnDisplay(OD);
                                Nummerneingabe = Nummerneingabe.Substring(1);
                                showNumbers = showNumbers.Substring(1);
                                OD.OMDaten.BonierMenge = Nummerneingabe;
                                ShowNummerOnDisplay(OD);
                            }
                            GetString(OD);
                            return;
                        }

                        // A selection inside the list, including -1, becomes the fallback. A
                        // selection past the end keeps the previous fallback: with 4 rows,
                        // zeileIndex 6 leaves zeileIndexOld unchanged.
                        if (zeileIndex <= BonierListe.Count - 1)
                        {
                            zeileIndexOld = zeileIndex;
                        }
                        plusMinusButton = true;
                        AddMengeToBonierung(zeileIndexOld, OD);

                        skiptsl = true;
                        OD.OMDaten.Daten = string.Empty;
                        OD.OMDaten.Daten2 = string.Empty;
                        return; 
                    }
                    // With digits typed, "-" prefixes the number once, so "12" becomes "-12" and a
                    // second "-" changes nothing. Without digits, it subtracts one from the
                    // selected row.
                    if (OD.OMDaten.Daten2 == "-")
                    {
                        if (Nummerneingabe.Length > 0)
                        {
                            if (!Nummerneingabe.Contains("-"))
                            {
                                Nummerneingabe = OD.OMDaten.Daten2 + Nummerneingabe;
                                showNumbers = OD.OMDaten.Daten2 + showNumbers;
                                OD.OMDaten.BonierMenge = Nummerneingabe;
                                ShowNummerOnDisplay(OD);
                            }
                            GetString(OD);
                            return;
                        }

                        if (zeileIndex <= BonierListe.Count - 1)
                        {
                            zeileIndexOld = zeileIndex;
                        }
                        plusMinusButton = true;
                        SubtractMengeFromBonierung(zeileIndexOld, OD);

                        skiptsl = true;
                        OD.OMDaten.Daten = string.Empty;
                        OD.OMDaten.Daten2 = string.Empty;
                        return;
                    }
                    // "C" clears all buffers and the display text. There is no return, so the code
                    // runs on to the end of the block, where skiptsl keeps "C" out of the number
                    // and input is re-armed.
                    if (OD.OMDaten.Daten2 == "C")
                    {
                        DeleteNummerOnDisplay(OD);
                        Nummerneingabe = string.Empty;
                        NummerMenge = String.Empty;
                        showNumbers = String.Empty;
                        OD.OMDaten.BonierMenge = string.Empty;
                        OD.OMDaten.Daten = string.Empty;
                        skiptsl = true;
                    }
                    // "*" turns the digits typed so far into the quantity and starts a new item
                    // number; the display shows the quantity followed by "*".
                    if (OD.OMDaten.Daten2 == "*")
                    {
                        NummerMenge = Nummerneingabe;
                        OD.OMDaten.BonierMenge = NummerMenge;
                        
                        showNumbers = NummerMenge + "*";
                        Nummerneingabe = String.Empty;

                        ShowNummerOnDisplay(OD);
                        OD.OMDaten.Daten = string.Empty;
                        skiptsl = true;
                    }
                    // Menu-card storno: KeyCode is set to 14 and the origin flagged, so
                    // TouchMenuCard cancels the selected row or re-arms through
                    // ActivateAndGetStringAfterClosingList.
                    if (OD.OMDaten.Daten2.ToUpper() == "STORNO")
                    {
                        OD.OMDaten.KeyCode = 14;
                        StornoByMenuCard = true;
                        TouchMenuCard(OD);
                        OD.OMDaten.Daten2 = string.Empty;
                        OD.OMDaten.Daten = String.Empty;
                        return;
                    }
                    // W-BON, BAR, SA-RG, SA-NR and MB are handled the same way: the key text is
                    // sent unchanged as the command, the window is marked inactive and the timer
                    // stopped.
                    if (OD.OMDaten.Daten2.ToUpper() == "W-BON")
                    {
                        OD.OMDaten.KeyCode = 14;
                        GalvoniaFilePCOM.WriteGalvoniaFile("W-BON", OD.WS);
                        BonierfensterAktiv = false;
                        OD.OMDaten.Daten2 = string.Empty;
                        OD.OMDaten.Daten = String.Empty;
                        StopTimer(OD);
                        return;
                    }
                    if (OD.OMDaten.Daten2.ToUpper() == "BAR")
                    {
                        OD.OMDaten.KeyCode = 14;
                        GalvoniaFilePCOM.WriteGalvoniaFile("BAR", OD.WS);
                        BonierfensterAktiv = false;
                        OD.OMDaten.Daten2 = string.Empty;
                        OD.OMDaten.Daten = String.Empty;
                        StopTimer(OD);
                        return;
                    }
                    if (OD.OMDaten.Daten2.ToUpper() == "SA-RG")
                    {
                        OD.OMDaten.KeyCode = 14;
                        GalvoniaFilePCOM.WriteGalvoniaFile("SA-RG", OD.WS);
                        BonierfensterAktiv = false;
                        OD.OMDaten.Daten2 = string.Empty;
                        OD.OMDaten.Daten = String.Empty;
                        StopTimer(OD);
                        return;
                    }
                    if (OD.OMDaten.Daten2.ToUpper() == "SA-NR")
                    {
                        OD.OMDaten.KeyCode = 14;
                        GalvoniaFilePCOM.WriteGalvoniaFile("SA-NR", OD.WS);
                        BonierfensterAktiv = false;
                        OD.OMDaten.Daten2 = string.Empty;
                        OD.OMDaten.Daten = String.Empty;
                        StopTimer(OD);
                        return;
                    }
                    if (OD.OMDaten.Daten2.ToUpper() == "MB")
                    {
                        OD.OMDaten.KeyCode = 14;
                        GalvoniaFilePCOM.WriteGalvoniaFile("MB", OD.WS);
                        BonierfensterAktiv = false;
                        OD.OMDaten.Daten2 = string.Empty;
                        OD.OMDaten.Daten = String.Empty;
                        StopTimer(OD);
                        return;
                    }
                    if (OD.OMDaten.Daten2.ToUpper() == "GANG")
                    {
                        // Courses open only when courses exist, the course function is on and the
                        // course screen is not already enabled; otherwise input is re-armed.
                        // Visibility comes from GetPosArtikelVisibleGang, which returns false on
                        // any error, and the device then switches to its GetGang state and builds
                        // that mask.
                        if (OD.OMDaten.DicGaenge.Count == 0 || !OD.OMDaten.IsGangFunktion || OD.OMDaten.IsGangEnabled)
                        {
                            GetString(OD);
                            return;
                        }
                        OD.OMDaten.IsGangEnabled = true;
                        OD.OMDaten.KeyCode = 14;
                        OD.OMDaten.IsGangVisible = GetPosArtikelVisibleGang(OD.OMDaten);
                        OD.OMDaten.IsProduktInfo = true;

                        // Without a selected row (after a storno, or a touch below the list) the
                        // course screen opens with the course it had.
                        if (BonierListe.Count > 0 && zeileIndex >= 0 && zeileIndex <= BonierListe.Count - 1)
                        {
                            String[] s = BonierListe[zeileIndex].Split('|');
                            OD.OMDaten.TiposGang = s[0];
                        }

                        OD.SetState(OD.GetGang);
                        OD.CreateMask();
                        BonierfensterAktiv = false;
                        OD.OMDaten.Daten2 = string.Empty;
                        OD.OMDaten.Daten = String.Empty;
                        StopTimer(OD);
                        return;
                    }
                    if (OD.OMDaten.Daten2.ToUpper() == "INFO")
                    {
                        OD.OMDaten.KeyCode = 14;
                        GalvoniaFilePCOM.WriteGalvoniaFile("PRINFO", OD.WS);
                        OD.OMDaten.IsProduktInfo = true;
                        BonierfensterAktiv = false;
                        OD.OMDaten.Daten2 = string.Empty;
                        OD.OMDaten.Daten = String.Empty;
                        StopTimer(OD);
                        return;
                    }
                    // OK books the typed item. The quantity is NummerMenge, or 1 when none was
                    // given. An item number of one to five characters is left-padded to five ("42"
                    // gives "00042") and checked for a side dish before it is written. With no
                    // digits, only the buffers and display are cleared and input is re-armed.
                    if (OD.OMDaten.Daten2 == "OK")
                    {

                        if (zeileIndex <= BonierListe.Count - 1)
                        {
                            zeileIndexOld = zeileIndex;
                        }
                        int m = 0;
                        if (NummerMenge.Length > 0)
                        {
                            m = int.Parse(NummerMenge);
                        }
                        else
                        {
                            m = 1;
                        }
                        if (Nummerneingabe.Length < 6 && Nummerneingabe.Length > 0)
                        {
                            Nummerneingabe = Nummerneingabe.PadLeft(5, '0');
                            GalvoniaBonierung ob = new GalvoniaBonierung(m, Nummerneingabe);
                            CheckIfBeilage(OD, Nummerneingabe);
                            ob.WriteBonierungMenuCardToFile(OD);
                            NummerMenge = string.Empty;
                            Nummerneingabe = String.Empty;
                            showNumbers = String.Empty;
                            OD.OMDaten.BonierMenge = string.Empty;
                            OD.OMDaten.OmLetzteWarengruppe = String.Empty;
                            DeleteNummerOnDisplay(OD);
                        }
                        else
                        {
                            NummerMenge = string.Empty;
                            Nummerneingabe = String.Empty;
                            showNumbers = String.Empty;
                            OD.OMDaten.BonierMenge = string.Empty;
                            OD.OMDaten.OmLetzteWarengruppe = String.Empty;
                            DeleteNummerOnDisplay(OD);
                            GetString(OD);
                        }
                        OD.OMDaten.Daten = string.Empty;
                        OD.OMDaten.Daten2 = string.Empty;
                        return;
                    }
                    // Digits are appended while fewer than five characters are held. A sixth key
                    // is dropped, but input is still re-armed: "12345" followed by "6" stays
                    // "12345".
                    if (Nummerneingabe.Length < 5 && !skiptsl)
                    {
                        Nummerneingabe += OD.OMDaten.Daten2;
                        showNumbers += OD.OMDaten.Daten2;
                        OD.OMDaten.BonierMenge = Nummerneingabe;
                        ShowNummerOnDisplay(OD);
                    }
                    OD.OMDaten.Daten = string.Empty;
                    OD.OMDaten.Daten2 = string.Empty;
                    skiptsl = false;
                    GetString(OD);
                    return;
                }
                #endregion

                #region LÖSCHE NUMMEREINGABE ANZEIGE
                // Any non-ZIFFER data abandons a half-typed number and clears it from the display.
                if (OD.OMDaten.BonierMenge != string.Empty)
                {
                    OD.OMDaten.BonierMenge = String.Empty;
                    Nummerneingabe = string.Empty;
                    NummerMenge = String.Empty;
                    showNumbers = String.Empty;
                    DeleteNummerOnDisplay(OD);
                }
                #endregion
                
                #region KEYCODES RESULTATE

                // Key 98 with no pending list only reactivates the display and re-arms input. With
                // a list, the touch display is reactivated and the pending items are processed
                // below.
                if (OD.OMDaten.KeyCode == 98 && OD.OMDaten.ListBonierung == null)
                {
                    ActivateAndGetStringAfterClosingList(OD);
                    OD.OMDaten.KeyCode = 0;
                    return;
                }
                if (OD.OMDaten.KeyCode == 98 && OD.OMDaten.ListBonierung != null)
                {
                    ActivateTouchDisplay(OD);
                }
                #endregion

                #region KEYCODES ABARBEITEN
                bool write = false;
                // The items are copied so they can be removed from ListBonierung during the loop.
                // Each "QQQQ" item is booked as a menu-card item and each "WAGR" item is dropped.
                // The first item of any other group is booked, and then i is pushed past the end
                // to stop the loop. Items after it stay pending for a later call.
                List<GalvoniaBonierung> ls = new List<GalvoniaBonierung>();
                foreach (GalvoniaBonierung oT in OD.OMDaten.ListBonierung)
                {
                    ls.Add(oT);
                }
                for (int i = 0; i < ls.Count; i++ )
                {
                    // write becomes true as soon as there is any item, even one that is only
                    // dropped. Input is re-armed only when the pending list was empty.
                    write = true;
                    GalvoniaBonierung OT = ls[i];

                    if (OT.Sparte == "QQQQ")
                    {
                        CheckIfBeilage(OD, OT.Arnr);
                        OT.WriteBonierungMenuCardToFile(OD);
                        OD.OMDaten.Daten = "BON";
                        OD.OMDaten.ListBonierung.Remove(OT);                        
                    }
                    else
                    {
                        if (!(OT.Sparte == "WAGR"))
                        {
                            // The count is taken before this item is removed, so 2 pending items
                            // give true (one remains) and 1 gives false.
                            if (OD.OMDaten.ListBonierung.Count > 1)
                                bonsvorhanden = true;
                            else
                                bonsvorhanden = false;

                            // Side-dish items are written with WriteBonierungBeilage. Other items
                            // first go through CheckBeilageNachSparten, which may record a main
                            // row and request a full redraw.
                            if (OT.Beilage)
                            {
                                OT.WriteBonierungBeilage(OD);                                
                            }
                            else
                            {
                                CheckBeilageNachSparten(OD, OT);
                                OT.WriteBonierungToFile(OD);                                
                            }
                            OD.OMDaten.Daten = "BON";
                            OD.OMDaten.ListBonierung.Remove(OT);
                            i = ls.Count + 1;
                        }
                        else
                        {
                            OD.OMDaten.ListBonierung.Remove(OT);
                        }
                    }                    
                }
                if (!write)
                {
                    GetString(OD);
                } 
                #endregion
            }
            catch (Exception ex)
            {
                WriteLog.OnLogFileEvent(new object(), new LogFileArgs(ex, "HandleDaten", ex.Message, "clsBonierfenster"));
            }
            finally
            {
                OD.OMDaten.Daten = string.Empty;
                OD.OMDaten.Daten2 = string.Empty;
            }
        }

        /// <summary>
        /// Adds one to row Index and writes it back. Field 1 "-" marks a negative row and field 2
        /// holds its size. A normal row of 3 becomes 4, and a negative row of 3 becomes 2 and is
        /// written as -2. A negative row of 1 reaches 0 and is cancelled with STORNO. Rows flagged
        /// "J" or "B" are written with quantity 1 in both signs.
        /// </summary>
        private void AddMengeToBonierung(int Index, GalvoniaDevice OD)
        {
            try
            {
                if (BonierListe.Count > 0 && Index <= BonierListe.Count - 1)
                {
                    OD.OMDaten.Tipos1Zeile = BonierListe[0].Split('|')[0];
                    string newMenge;
                    String[] s = BonierListe[Index].Split('|');
                    int m = 0;
                    string oldMenge = s[1];
                    if (s[6] == "J" || s[6] == "B")
                    {
                        if (oldMenge == "-")
                            m = -1;
                        else
                            m = 1;
                    }
                    else
                    {
                        if (oldMenge == "-")
                            m = int.Parse(s[2]) - 1;
                        else
                            m = int.Parse(s[2]) + 1;
                    }



                    // Zero quantity is never written as a row; the row is cancelled with the same
                    // payload as a storno key, and plusMinusButton is cleared.
                    if (m == 0)
                    {
                        String[] bon = BonierListe[0].Split('|');
                        newMenge = s[0].Trim() + "|" + bon[0].Trim();
                        GalvoniaFilePCOM.WriteGalvoniaFile("STORNO", newMenge, OD.WS);
                        plusMinusButton = false;
                    }
                    else
                    {
                        if (oldMenge == "-")
                            m = m * -1;
                        GalvoniaBonierung w = new GalvoniaBonierung(Index, m, BonierListe);
                        w.WriteBonierungToFileFromDisplay(OD);
                    }
                }
                else
                {
                    GetString(OD);
                }
            }
            catch (Exception ex)
            {
                WriteLog.OnLogFileEvent(new object(), new LogFileArgs(ex, "AddMengeToBonierung", ex.Message, "clsBonierfenster"));
            }
        }

        /// <summary>
        /// Subtracts one from row Index. A normal row of 3 becomes 2, and a row of 1 reaches 0 and
        /// is cancelled with STORNO. A negative row of 3 becomes 4 and is written as -4. Rows
        /// flagged "J" are written with quantity -1 in both signs; "B" rows take the normal path
        /// here.
        /// </summary>
        private void SubtractMengeFromBonierung(int Index, GalvoniaDevice OD)
        {
            try
            {
                if (BonierListe.Count > 0 && Index <= BonierListe.Count - 1)
                {
                    OD.OMDaten.Tipos1Zeile = BonierListe[0].Split('|')[0];
                    string newMenge;
                    String[] s = BonierListe[Index].Split('|');
                    int m = 0;
                    string oldMenge = s[1];
                    if (s[6] == "J")
                    {
                        if (oldMenge == "-")
                            m = 1;
                        else
                            m = -1;
                    }
                    else
                    {
                        if (oldMenge == "-")
                            m = int.Parse(s[2]) + 1;
                        else
                            m = int.Parse(s[2]) - 1;
                    }

                    if (m == 0)
                    {
                        String[] bon = BonierListe[0].Split('|');
                        newMenge = s[0].Trim() + "|" + bon[0].Trim();
                        GalvoniaFilePCOM.WriteGalvoniaFile("STORNO", newMenge, OD.WS);
                        plusMinusButton = false;
                    }
                    else
                    {
                        if (oldMenge == "-")
                            m = m * -1;
                        GalvoniaBonierung w = new GalvoniaBonierung(Index, m, BonierListe);
                        w.WriteBonierungToFileFromDisplay(OD);
                    }
                }
                else
                {
                    GetString(OD);
                }
            }
            catch (Exception ex)
            {
                WriteLog.OnLogFileEvent(new object(), new LogFileArgs(ex, "SubtractMengeFromBonierung", ex.Message, "clsBonierfenster"));
            }
        }

        /// <summary>
        /// Changes the sort quantity in field 11 by one and writes the row again with its quantity
        /// from field 2. A negative sort quantity only re-arms input. Subtracting stops at 0, so 0
        /// stays 0. Adding is capped at BonSortierungBegrenzung, so with a cap of 3, the value 3
        /// stays 3.
        /// </summary>
        private void SubtractAddMengeFromBonsortierung(int Index, GalvoniaDevice OD, bool subtractMenge)
        {
            try
            {
                if (BonierListe.Count > 0 && Index <= BonierListe.Count - 1)
                {
                    OD.OMDaten.Tipos1Zeile = BonierListe[0].Split('|')[0];
                    String[] s = BonierListe[Index].Split('|');
                    int m = 0;
                    string oldMenge = s[1];
                    int artmenge = int.Parse(s[11].Trim());

                    if (artmenge < 0)
                    {
                        GetString(OD);
                        return;
                    }

                    if (subtractMenge)
                    {
                        artmenge = artmenge - 1;
                        if (artmenge < 0)
                        {
                            artmenge = artmenge + 1;
                        }
                    }
                    else
                    {
                        artmenge = artmenge + 1;
                        if (artmenge > OD.OMDaten.BonSortierungBegrenzung)
                            artmenge = OD.OMDaten.BonSortierungBegrenzung;
                    }

                    m = int.Parse(s[2]);

                    GalvoniaBonierung w = new GalvoniaBonierung(Index, m, artmenge, BonierListe);
                    w.WriteBonierungToFileFromDisplay(OD);
                }
                else
                {
                    GetString(OD);
                }
            }
            catch (Exception ex)
            {
                WriteLog.OnLogFileEvent(new object(), new LogFileArgs(ex, "SubtractMengeFromBonierung", ex.Message, "clsBonierfenster"));
            }
        }

        public IGalvoniaState ReturnState()            
        {
            return this;
        }

        /// <summary>
        /// With rows, PGUP sends the first row's key. PGDN sends the last row's key only when
        /// exactly 8 rows are shown and otherwise re-arms input. With no rows, PGUP sends "00000"
        /// and PGDN re-arms. pageup makes the next redraw of an 8-row list start from row 0.
        /// </summary>
        private void ButtonUpDown(string aktion)
        {
            try
            {
                string neu = "00000";

                if (BonierListe.Count > 0)
                {
                    pageup = true;
                    if (aktion == "PGDN")
                    {
                        if (BonierListe.Count == 8)
                            neu = BonierListe[BonierListe.Count - 1].Split('|')[0].Trim();
                        else
                        {
                            GetString(_OD);
                            return;
                        }


                    }
                    else
                    {
                        neu = BonierListe[0].Split('|')[0].Trim();
                    }

                    GalvoniaFilePCOM.WriteGalvoniaFile(aktion, neu, _OD.WS);
                }
                else
                {
                    if (aktion == "PGUP")
                    {
                        GalvoniaFilePCOM.WriteGalvoniaFile(aktion, neu, _OD.WS);
                    }
                    else
                    {
                        GetString(_OD);
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog.OnLogFileEvent(new object(), new LogFileArgs(ex, "ButtonUpDown", ex.Message, "clsBonierfenster"));
            }
        }

        /// <summary>
        /// Writes showNumbers at (10, 0). DeleteNummerOnDisplay blanks 15 characters at the same
        /// place, so a displayed entry longer than 15 characters is not fully cleared.
        /// </summary>
        private void ShowNummerOnDisplay(GalvoniaDevice OD)
        {
            try
            {
                OD.FrmOM.axOman.opendevice(OD.Serial, 16);
                OD.FrmOM.axOman.Locate(10, 0);
                OD.FrmOM.axOman.printoem(showNumbers);
            }
            catch (Exception ex)
            {
                WriteLog.OnLogFileEvent(new object(), new LogFileArgs(ex, "ShowNumberOnDisplay", ex.Message, "clsBonierfenster"));
            }
            finally
            {
                OD.FrmOM.axOman.closedevice(OD.Serial);
            }
        }

        private void ShowZeileInvers(GalvoniaDevice OD, bool getstring)
        {
            try
            {
                if (!openDevice)
                    OD.FrmOM.axOman.opendevice(OD.Serial, 16);

                if (inversed)
                {
                    if (oldInversedIndex >= 0)
                    {
                        if (BonierListe.Count > 0 && oldInversedIndex <= BonierListe.Count - 1)
                        {
                            int inverse = oldInversedIndex + 1;
                            OD.FrmOM.axOman.toggleline(inverse);
                            oldInversedIndex = -1;
                            inversed = false;
                            if (deleteInversed)
                            {
                                if (!openDevice)
                                    OD.FrmOM.axOman.closedevice(OD.Serial);
                                deleteInversed = false;
                                return;
                            }
                        }
                    }

                }

                if (zeileIndex >= 0 && zeileIndex <= 8)
                {
                    if (BonierListe.Count > 0 && zeileIndex <= BonierListe.Count - 1)
                    {
                        oldInversedIndex = zeileIndex;
                        int inverse = zeileIndex + 1;
                        inversed = true;
                        OD.FrmOM.axOman.toggleline(inverse);
                    }
                }

                if (getstring)
                {
                    if (BonierListe.Count == 0 && zeileIndex > 0)
                        zeileIndex = 0;
                    else
                        if (BonierListe.Count > 0 && zeileIndex >= BonierListe.Count)
                        {
                            zeileIndex = BonierListe.Count;
                        }
                    OD.FrmOM.axOman.getstring(255, 255, 0);

                }
                if (!openDevice)
                    OD.FrmOM.axOman.closedevice(OD.Serial);
            }
            catch (Exception ex)
            {
                WriteLog.OnLogFileEvent(new object(), new LogFileArgs(ex, "ShowZeileInvers", ex.Message, "clsBonierfenster"));
            }
        }

        private void DeleteNummerOnDisplay(GalvoniaDevice OD)
        {
            try
            {
                OD.FrmOM.axOman.opendevice(OD.Serial, 16);
                OD.FrmOM.axOman.Locate(10, 0);
                OD.FrmOM.axOman.repeatsequence(15, " ");
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile("DeleteNumberOnDisplay: " + ex.Message);
            }
            finally
            {
                OD.FrmOM.axOman.closedevice(OD.Serial);
            }
        }

        /// <summary>
        /// Draws the list from index oldCountOfList on. Each row shows its quantity right-aligned
        /// in three characters, then "* " or four spaces and the description at column 0. The
        /// amount or the price goes at column 18, or a "-" at 19 with the amount at 20 for negative
        /// rows. The print or sort mark goes at 23, a second sort mark at 25, and the table total
        /// at (17, 0).
        /// </summary>
        private void ShowBonierArtikel(GalvoniaDevice OD)
        {
            bool removeEndedList= false;
            try
            {
                #region hiddendisplays
                openDevice = false;

                // A list that stays at 8 rows runs macro 49 and drops the highlight flag before it
                // is drawn again.
                if (BonierListe.Count == 8 && oldCountOfList == 8)
                {
                    OD.FrmOM.axOman.runmacro(49);
                    inversed = false;
                }
                if (pageup && BonierListe.Count == 8)
                {
                    oldCountOfList = 9;
                }
                pageup = false;

                string q = String.Empty;
                List<string> addedlist = new List<string>();


                clsHelpFunc hf = new clsHelpFunc(OD);

                // From here, the device stays open across the helper calls, so ShowZeileInvers
                // does not open or close it. It is closed on the empty-list return and at the end.
                openDevice = true;

                OD.FrmOM.axOman.Locate(0, 0);
                double tisch = OD.OMDaten.Tischnummer / 100.00;
                // The table button (key 28, labelled "T" plus Tischnummer / 100 in the current
                // culture, so 1205 gives 12.05) and the retransmit button (key 25, shown only when
                // Retr is set) are drawn once per activation.
                if (!firstButton)
                {
                    OD.FrmOM.axOman.TouchButton(3, 28, TB_MOD_DISABLE + TB_MOD_RESET, 0, "", "T" + tisch);
                    if (!string.IsNullOrEmpty(OD.OMDaten.Retr))
                    {
                        OD.FrmOM.axOman.Locate(13, 9);
                        OD.FrmOM.axOman.TouchButton(3, 25, TB_MOD_DISABLE + TB_MOD_RESET, 0, "", OD.OMDaten.Retr);
                    }

                    firstButton = true;
                }

                if (BonierListe.Count > 0)
                    addedlist = BonierListe;

                // Empty list: macro 49 runs, the total area at (17, 0) is blanked with 14 spaces,
                // the touch macro runs and input is armed unless items are pending. The device is
                // then closed and the method returns.
                if (BonierListe.Count == 0)
                {
                    
                    OD.FrmOM.axOman.runmacro(49);
                    OD.FrmOM.axOman.Locate(17, 0);
                    OD.FrmOM.axOman.repeatsequence(14, " ");
                    OD.FrmOM.axOman.KeylinkMode(1);
                    OD.FrmOM.axOman.runmacro(65);
                    inversed = false;
                    if (!bonsvorhanden)
                    {
                        OD.FrmOM.axOman.getstring(255, 255, 0);
                    }
                    OD.FrmOM.axOman.closedevice(OD.Serial);
                    openDevice = false;
                    return;
                }
                #endregion
                #region SHOW BONIERLISTE
                string sumtisch = String.Empty;
                int showDataIndex = 1;

                // A single-row list runs macro 49 here. removeEndedList keeps the later refresh
                // step from running it again and from clearing the highlight.
                if (addedlist.Count == 1)
                {
                    removeEndedList = true;
                    OD.FrmOM.axOman.runmacro(49);
                }

                #region showtopascontinue
                int i = 0;

                if (oldCountOfList == addedlist.Count)
                {
                    oldCountOfList = 0;
                    showDataIndex = 1;
                }

                if (oldCountOfList > addedlist.Count || refreshBonierListe)
                {
                    refreshBonierListe = false;
                    if (!removeEndedList)
                    {
                        OD.FrmOM.axOman.runmacro(49);
                        inversed = false;
                    }
                    oldCountOfList = 0;
                    showDataIndex = 1;
                }
                else
                    showDataIndex = oldCountOfList + 1;

                // An existing highlight is removed before rows are drawn over it. ShowZeileInvers
                // with deleteInversed set only toggles the old line back.
                if (inversed && !removeEndedList)
                {
                    deleteInversed = true;
                    ShowZeileInvers(OD, false);
                }
                #endregion

                i = oldCountOfList;
                for (; i <= addedlist.Count - 1; i++)
                {
                    q = addedlist[i];
                    var pos = new GalvoniaTischPosition(q);

                    OD.FrmOM.axOman.Locate(0, showDataIndex);

                    // A row with an empty quantity is drawn with blanks in the quantity column;
                    // otherwise a quantity of "2" is shown as "  2* " before the description.
                    if (string.IsNullOrEmpty(pos.FMenge))
                        OD.FrmOM.axOman.printoem(pos.FMenge.PadLeft(3) + "    " + pos.FArbez.Trim());
                    else
                        OD.FrmOM.axOman.printoem(pos.FMenge.PadLeft(3) + "* " + pos.FArbez.Trim());

                    OD.FrmOM.axOman.Locate(18, showDataIndex);
                    if (_OD.OMDaten.ShowBetragBoniersystem)
                    {
                        if (pos.IsNegativ)
                        {
                            OD.FrmOM.axOman.Locate(19, showDataIndex);
                            OD.FrmOM.axOman.printoem("-");
                            OD.FrmOM.axOman.Locate(20, showDataIndex);
                            OD.FrmOM.axOman.printoem(pos.FBetrag.PadRight(5));
                        }
                        else
                        {
                            OD.FrmOM.axOman.printoem(pos.FBetrag.PadRight(5));
                        }
                    }
                    else
                    {
                        OD.FrmOM.axOman.printoem(pos.FPreis.PadRight(5));
                    }
                    OD.FrmOM.axOman.Locate(23, showDataIndex);
                    if (!OD.OMDaten.Bonsortierung)
                    {
                        OD.FrmOM.axOman.printoem(pos.FBonDruck);
                    }
                    else
                    {
                        OD.FrmOM.axOman.printoem(pos.TiBonsortierung);
                    }
                    OD.FrmOM.axOman.Locate(25, showDataIndex);
                    if (!string.IsNullOrEmpty(pos.FBonDruck))
                    {
                        OD.FrmOM.axOman.printoem(pos.TiBonsortierung2);
                    }
                    // zeileIndex ends on the last drawn row, and sumtisch ends with the last drawn
                    // row's total, which is the one shown.
                    zeileIndex = showDataIndex - 1;
                    showDataIndex = showDataIndex + 1;
                    sumtisch = pos.TischsummeRaw;
                }

                // A list of 8 or more rows is redrawn completely on the next call.
                if (addedlist.Count >= 8)
                    refreshBonierListe = true;

                OD.FrmOM.axOman.Locate(17, 0);
                // When no row was drawn, sumtisch is empty and GetTischsumme returns "0,00".
                OD.OMDaten.SuTisch = GetTischsumme(sumtisch);
                OD.FrmOM.axOman.printoem(GetTischsumme(sumtisch).PadLeft(8));


                #endregion

                OD.FrmOM.axOman.TouchEnable();
                OD.FrmOM.axOman.KeylinkMode(1);
                OD.FrmOM.axOman.runmacro(65);
                
                // After a +/- change, the row that was changed stays selected instead of the last
                // drawn row.
                if (plusMinusButton)
                    zeileIndex = zeileIndexOld;

                if (!bonsvorhanden)
                {
                    OD.FrmOM.axOman.getstring(255, 255, 0);
                }
                OD.FrmOM.axOman.closedevice(OD.Serial);
                openDevice = false;
                plusMinusButton = false;
            }
            catch (Exception ex)
            {
                WriteLog.OnLogFileEvent(new object(), new LogFileArgs(ex, "ShowBonierArtikel", ex.Message, "clsBonierfenster"));
            }
        }

        /// <summary>
        /// Splits "sign|cents" and formats the cents divided by 100 with two decimals in the
        /// current culture. "-|1250" gives "-" followed by 12.50, and "|1250" gives 12.50 without a
        /// sign. Text with no second field, or a value that does not parse, returns the literal
        /// "0,00".
        /// </summary>
        private String GetTischsumme(string data)
        {
            string betrag = string.Empty;
            try
            {
                string[] bon = data.Split('|');
                if (bon[0].Trim() == "-")
                {
                    betrag = bon[0].Trim() + String.Format("{0:F}", ((double.Parse(bon[1].Trim()) / 100)));
                }
                else
                    betrag = String.Format("{0:F}", ((double.Parse(bon[1].Trim()) / 100)));
            }
            catch
            {
                return "0,00";
            }
            return betrag;
        }

        private void ShowCalculator(GalvoniaDevice OD)
        {
            try
            {
                OD.FrmOM.axOman.opendevice(OD.Serial, 16);
                OD.FrmOM.axOman.Calculator();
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
        /// Does nothing while items are pending. Otherwise it arms device input, and in finally it
        /// restarts the inactivity minute even when the device calls fail.
        /// </summary>
        public void GetString(GalvoniaDevice OD)
        {
            if (bonsvorhanden)
                return;

            try
            {
                OD.FrmOM.axOman.opendevice(OD.Serial, 16);
                OD.FrmOM.axOman.getstring(255, 255, 0);
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile("GetString: " + ex.Message);
            }
            finally
            {
                OD.FrmOM.axOman.closedevice(OD.Serial);
                vglDateTime = System.DateTime.Now;
            }
        }

        /// <summary>
        /// Same as GetString, with TouchEnable before input is armed; used where the touch panel
        /// may be off.
        /// </summary>
        public void GetStringAndTouchEnable(GalvoniaDevice OD)
        {
            if (bonsvorhanden)
                return;

            try
            {
                OD.FrmOM.axOman.opendevice(OD.Serial, 16);
                OD.FrmOM.axOman.TouchEnable();
                OD.FrmOM.axOman.getstring(255, 255, 0);
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile(ex.Message);
            }
            finally
            {
                OD.FrmOM.axOman.closedevice(OD.Serial);
                vglDateTime = System.DateTime.Now;
            }
        }

        /// <summary>
        /// Runs the touch macro 65 without arming input, and restarts the inactivity minute.
        /// </summary>
        public void ActivateTouchDisplay(GalvoniaDevice OD)
        {
            try
            {
                OD.FrmOM.axOman.opendevice(OD.Serial, 16);
                OD.FrmOM.axOman.runmacro(65);
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile(ex.Message);
            }
            finally
            {
                OD.FrmOM.axOman.closedevice(OD.Serial);
                vglDateTime = System.DateTime.Now;
            }
        }

        /// <summary>
        /// Runs macro 65, sets KeylinkMode(1) and arms input whether or not bonsvorhanden is set,
        /// then restarts the inactivity minute.
        /// </summary>
        public void ActivateAndGetStringAfterClosingList(GalvoniaDevice OD)
        {
            try
            {
                OD.FrmOM.axOman.opendevice(OD.Serial, 16);
                OD.FrmOM.axOman.runmacro(65);
                OD.FrmOM.axOman.KeylinkMode(1);
                OD.FrmOM.axOman.getstring(255, 255, 0);
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile(ex.Message);
            }
            finally
            {
                OD.FrmOM.axOman.closedevice(OD.Serial);
                vglDateTime = System.DateTime.Now;
            }
        }

        /// <summary>
        /// "BEIL" is replaced by the side-dish card that HashBeilproWg maps to the last product
        /// group, when one is stored. That card is recorded and OmBeilageWGaktiv is set. Without a
        /// mapping, "BEIL" is passed on unchanged. The device is not opened here; callers open it
        /// first.
        /// </summary>
        private void ShowArtikelListe(string karte)
        {
            try
            {
                if (karte == "BEIL")
                {
                    if (!string.IsNullOrEmpty(_OD.OMDaten.OmLetzteWarengruppe))
                    {
                        if (_OD.OMDaten.HashBeilproWg.Contains(_OD.OMDaten.OmLetzteWarengruppe))
                        {
                            karte = (string)_OD.OMDaten.HashBeilproWg[_OD.OMDaten.OmLetzteWarengruppe];
                            clsVariablen.OMLetzteBeilagenKarte = karte;
                            _OD.OMDaten.OmBeilageWGaktiv = true;
                        }
                    }
                }
                _OD.FrmOM.axOman.runmacro(104);//PROCESS_FUNCTION 
                _OD.FrmOM.axOman.ListfileShow(karte, 1, 0, 0);
                _OD.FrmOM.axOman.getstring(255, 255, 0);
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile(ex.Message);
            }
        }

        /// <summary>
        /// Before a menu-card item is booked, it records the current row as the main row when arnr
        /// is a side dish (in HashBeilagen) and the list has rows. Only the first side dish sets
        /// the index, because it is assigned only while it is below 0. The window is then marked
        /// inactive. Any other case clears the index to -1.
        /// </summary>
        private void CheckIfBeilage(GalvoniaDevice OD, string arnr)
        {
            try
            {
                if (zeileIndex <= BonierListe.Count - 1)
                {
                    zeileIndexOld = zeileIndex;
                }
                if (zeileIndexOld >= 0)
                {
                    if (OD.OMDaten.HashBeilagen.Contains(arnr) && BonierListe.Count > 0)
                    {
                        if (OD.OMDaten.TiposHauptBeilageIndex < 0)
                            OD.OMDaten.TiposHauptBeilageIndex = zeileIndexOld;
                        BonierfensterAktiv = false;
                    }
                    else
                    {
                        OD.OMDaten.TiposHauptBeilageIndex = -1;
                    }
                }
                else
                {
                    OD.OMDaten.TiposHauptBeilageIndex = -1;
                }
            }
            catch (Exception ex)
            {
                WriteLog.OnLogFileEvent(new object(), new LogFileArgs(ex, "CheckIfBeilage", ex.Message, "clsBonierfenster"));
            }
        }

        /// <summary>
        /// Same as CheckIfBeilage, but without the HashBeilagen lookup: with a valid fallback row
        /// and a non-empty list, the fax item always counts as a side dish.
        /// </summary>
        private void CheckIfBeilageFaxBeilage(GalvoniaDevice OD, string arnr)
        {
            try
            {
                if (zeileIndex <= BonierListe.Count - 1)
                {
                    zeileIndexOld = zeileIndex;
                }
                if (zeileIndexOld >= 0)
                {
                    if (BonierListe.Count > 0)
                    {
                        if (OD.OMDaten.TiposHauptBeilageIndex < 0)
                            OD.OMDaten.TiposHauptBeilageIndex = zeileIndexOld;
                        BonierfensterAktiv = false;
                    }
                    else
                    {
                        OD.OMDaten.TiposHauptBeilageIndex = -1;
                    }
                }
                else
                {
                    OD.OMDaten.TiposHauptBeilageIndex = -1;
                }
            }
            catch (Exception ex)
            {
                WriteLog.OnLogFileEvent(new object(), new LogFileArgs(ex, "CheckIfBeilage", ex.Message, "clsBonierfenster"));
            }
        }
        /// <summary>
        /// Looks up the item by group (Sparte) and position (Index) in HashArtikel and takes its
        /// field 0 as the item number. With no main row pending and no tapped row, the main row
        /// defaults to the last list row. A side-dish item records that row once and forces a full
        /// redraw; any other item clears the main-row index.
        /// </summary>
        private void CheckBeilageNachSparten(GalvoniaDevice OD, GalvoniaBonierung bon)
        {
            try
            {
                if (OD.OMDaten.HashArtikel.Contains(bon.Sparte))
                {
                    List<string> l = (List<string>)OD.OMDaten.HashArtikel[bon.Sparte];
                    string[] a = l[bon.Index].Split('|');
                    string str = string.Empty;
                    if (a.Length > 0)
                        str = a[0].Trim();
                    else
                        return;

                    if (zeileIndex <= BonierListe.Count - 1)
                    {
                        if (OD.OMDaten.TiposHauptBeilageIndex < 0 && !preArSelected)
                        {
                            zeileIndexOld = BonierListe.Count - 1;
                        }
                        else
                            zeileIndexOld = zeileIndex;

                        preArSelected = false;
                    }

                    if (zeileIndexOld >= 0)
                    {
                        if (OD.OMDaten.HashBeilagen.Contains(str))
                        {
                            if (OD.OMDaten.TiposHauptBeilageIndex < 0)
                            {
                                OD.OMDaten.TiposHauptBeilageIndex = zeileIndexOld;
                            }
                            refreshBonierListe = true;
                        }
                        else
                        {
                            OD.OMDaten.TiposHauptBeilageIndex = -1;
                        }
                    }
                    else
                    {
                        OD.OMDaten.TiposHauptBeilageIndex = -1;
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog.OnLogFileEvent(new object(), new LogFileArgs(ex, "CheckBeilageNachSparten", ex.Message, "clsBonierfenster"));
            }
        }

        /// <summary>
        /// Opens the numpad with the given macro: HandleDaten uses 87 for price and side-dish
        /// quantity, 86 for storno quantity, and the PREIS touch type uses 86 for a row quantity.
        /// </summary>
        public void ShowNumPadMenge(GalvoniaDevice OD, int macro)
        {
            try
            {
                OD.FrmOM.axOman.opendevice(OD.Serial, 16);
                OD.FrmOM.axOman.runmacro(macro);
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile("ShowNumPadMenge: " + ex.Message);
            }
            finally
            {
                OD.FrmOM.axOman.closedevice(OD.Serial);
            }
        }

        /// <summary>
        /// Sets oldCountOfList from the previous list: its count when the new list is the same
        /// size, smaller, or exactly one longer, and 0 when it grew by more or there was none.
        /// Example: 4 to 5 keeps 4, so only the new row is drawn; 4 to 7 gives 0. After a
        /// product-info round trip, the flag is consumed and the old list is kept.
        /// </summary>
        private void BonierlisteBearbeiten(GalvoniaDaten OD)
        {

            if (BonierListe == null)
                oldCountOfList = 0;
            else
            {
                oldCountOfList = BonierListe.Count;
                if (oldCountOfList < OD.OMList.Count)
                {
                    if ((OD.OMList.Count - oldCountOfList) != 1)
                    {
                        oldCountOfList = 0;
                    }
                }
            }
            if (OD.IsProduktInfo)
            {
                OD.IsProduktInfo = false;
            }
            else
                BonierListe = OD.OMList;
        }

        /// <summary>
        /// Replaces the list, marks all rows as already drawn and requests a full redraw. From the
        /// last row it takes field 9 as posOfArtikel when that number is above 0, and field 0
        /// otherwise, then sets usePositionOfList. Parse failures are only logged.
        /// </summary>
        private void BonierlisteGetPosArtikel(GalvoniaDaten OD)
        {
            try
            {
                BonierListe = OD.OMList;
                int i = 0;
                oldCountOfList = BonierListe.Count;
                refreshBonierListe = true;
                if (BonierListe != null)
                {
                    if (BonierListe.Count > 0)
                    {
                        String[] s = BonierListe[BonierListe.Count - 1].Split('|');
                        i = int.Parse(s[9].Trim());
                        if (i > 0)
                        {
                            posOfArtikel = s[9].ToString();
                        }
                        else
                        {
                            posOfArtikel = s[0].ToString();
                        }

                        OD.usePositionOfList = true;
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile("BonierlisteGetPosArtikel: " + ex.Message);
            }
        }

        /// <summary>
        /// Courses are visible only when the last row's FBonDruck is not "J", and the selected row
        /// has TiposHaupt "00000" and FBonDruck not "J". Any exception, such as a selection outside
        /// the list, returns false.
        /// </summary>
        private bool GetPosArtikelVisibleGang(GalvoniaDaten OD)
        {
            try
            {
                oldCountOfList = BonierListe.Count;
                bool visible = false;
                
                if (BonierListe != null)
                {
                    if (BonierListe.Count > 0)
                    {
                        var pos = new GalvoniaTischPosition(BonierListe[BonierListe.Count - 1]);
                        if (pos.FBonDruck == "J")
                            visible = false;
                        else
                            visible = true;

                        pos = new GalvoniaTischPosition(BonierListe[zeileIndex]);
                        if (pos.TiposHaupt != "00000")
                            visible = false;
                        if (pos.FBonDruck == "J")
                            visible = false;
                    }
                }
                return visible;
            }
            catch (Exception ex)
            {
                WriteLog.WriteLogFile("GetPosArtikelVisibleGang: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Handles menu-card keys. 73 sends ENDRE and leaves. 74 books the fax item with quantity 1
        /// when its group is "QQQQ", or without a fax item reopens the last product group's list or
        /// re-arms input. 14 cancels the selected row. StornoByMenuCard is always cleared after a
        /// storno key.
        /// </summary>
        public void TouchMenuCard(GalvoniaDevice OD)
        {
            try
            {
                if (OD.OMDaten.KeyCode == 73)//BUTTON_BACK keycode
                {
                    GalvoniaFilePCOM.WriteGalvoniaFile("ENDRE", OD.WS);
                    BonierfensterAktiv = false;
                    StopTimer(OD);
                }
                if (OD.OMDaten.KeyCode == 74)//BUTTON_SKIP keycode
                {
                    if (!string.IsNullOrEmpty(_OD.OMDaten.FaxArtikel))
                    {
                        GalvoniaBonierung ob = new GalvoniaBonierung(1, _OD.OMDaten.FaxArtikel);
                        if (ob.Sparte == "QQQQ")
                        {
                            CheckIfBeilageFaxBeilage(OD, ob.Arnr);
                            _OD.OMDaten.IsFaxAktiv = true;
                            ob.WriteBonierungMenuCardToFile(OD);
                        }
                    }
                    else
                    {
                        _OD.FrmOM.axOman.opendevice(_OD.Serial, 16);
                        if (!string.IsNullOrEmpty(OD.OMDaten.OmLetzteWarengruppe))
                        {
                            ShowArtikelListe(OD.OMDaten.OmLetzteWarengruppe);
                            OD.OMDaten.OMKartenZuOrdnung = OD.OMDaten.Daten2;
                            OD.OMDaten.Daten = string.Empty;
                            OD.OMDaten.Daten2 = string.Empty;
                            OD.OMDaten.OmLetzteWarengruppe = string.Empty;
                        }
                        else
                        {
                            OD.FrmOM.axOman.getstring(255, 255, 0);
                        }
                        OD.FrmOM.axOman.closedevice(OD.Serial);
                    }
                }
                if (OD.OMDaten.KeyCode == 14)//STORNEN
                {
                    // No cancellable row (selection outside 0..8 or past the list): a menu-card
                    // storno re-arms with ActivateAndGetStringAfterClosingList, and other stornos
                    // use GetString.
                    if (zeileIndex >= 0 && zeileIndex <= 8)
                    {
                        if (BonierListe.Count > 0 && zeileIndex <= BonierListe.Count - 1)
                        {
                            String[] bongetrankshw = BonierListe[0].Split('|');
                            String[] s = BonierListe[zeileIndex].Split('|');
                            String temp = s[0].Trim() + "|" + bongetrankshw[0].Trim();
                            GalvoniaFilePCOM.WriteGalvoniaFile("STORNO", temp, OD.WS);
                            zeileIndex = -1;
                        }
                        else
                        {
                            if (StornoByMenuCard)
                            {
                                StornoByMenuCard = false;
                                ActivateAndGetStringAfterClosingList(OD);
                            }
                            else
                                GetString(OD);
                        }
                    }
                    else
                    {
                        if (StornoByMenuCard)
                        {
                            StornoByMenuCard = false;
                            ActivateAndGetStringAfterClosingList(OD);
                        }
                        else
                        {
                            GetString(OD);
                        }
                    }
                    StornoByMenuCard = false;
                }
            }
            catch (Exception ex)
            {
                WriteLog.OnLogFileEvent(new object(), new LogFileArgs(ex, "TouchMenuCard", ex.Message, "clsBonierfenster"));
            }
        }
    }
}
