/*
 * Draws a touch list of DicGaenge entries on the device and turns taps on it into a
 * GalvoniaBonierung write. CreateMask clears any selection, fills rows 1 to 8 with one touch area
 * per entry and adds the C, G-VOR and G-OK buttons. TouchButtonPressed then gets the key code of
 * the tapped item. Row taps set _Artikelnummer and _oldIndex, and the two G buttons read
 * _Artikelnummer, so a row must be tapped after the last CreateMask before either button writes
 * anything. Rows are matched to entries only by the enumeration order of DicGaenge, so the mapping
 * holds only while that dictionary keeps the same entries and order.
 */
using System;
using AxEldaTor;

namespace KassePelrivexGalvonia
{
    /// <summary>
    /// Course picker. It lists up to eight courses from DicGaenge, lets one be marked, and writes
    /// it back through GalvoniaBonierung. _Artikelnummer holds the marked course key as five digits
    /// and _oldIndex holds its row.
    /// </summary>
    public class clsGang : IGalvoniaState
    {
        private GalvoniaDevice _OD;
        /// <summary>
        /// Row number of the highlighted entry once one is set; -1 means no row is highlighted, so
        /// there is no earlier line to toggle back.
        /// </summary>
        private int _oldIndex = -1;
        private string _Artikelnummer = string.Empty;

        public clsGang(GalvoniaDevice OD)
        {
            _OD = OD;
        }

        public void PowerOn(GalvoniaDevice OD)
        {
            clsHelpFunc.InitOM(OD);
        }

        public void PowerOff(GalvoniaDevice OD)
        {
            throw new System.NotImplementedException();
        }

        public void CreateMask(GalvoniaDevice OD)
        {
            // A new mask drops the earlier row and key, so G-VOR and G-OK wait for a fresh row tap
            // instead of writing a stale key.
            _oldIndex = -1;
            int num = 32;
            int num3 = 64;
            checked
            {
                int num5 = 8;
                _Artikelnummer = string.Empty;
                try
                {
                    // The device is opened inside the try, so the finally closes it even when
                    // opening or any drawing call throws.
                    OD.FrmOM.axOman.opendevice(OD.Serial, 16);
                    OD.FrmOM.axOman.flushkeyboard();
                    OD.FrmOM.axOman.clrscr();
                    OD.FrmOM.axOman.SysMode(4);
                    OD.FrmOM.axOman.DefWindow(2, 0, 0, 160, 160);
                    OD.FrmOM.axOman.TouchReset();
                    OD.FrmOM.axOman.selectfont(0);
                    OD.FrmOM.axOman.Locate(5, 0);
                    OD.FrmOM.axOman.runmacro(104);
                    OD.FrmOM.axOman.printoem("Gang einfügen");
                    int num6 = 0;
                    int num7 = 1;
                    // Each entry gets row num7 and touch id 100 + row; for example, the third
                    // entry goes on row 3 with id 103, and TouchButtonPressed subtracts 100 again
                    // to find that entry.
                    foreach (global::System.Collections.Generic.KeyValuePair<int, string> dicGang in OD.OMDaten.DicGaenge)
                    {
                        OD.FrmOM.axOman.Locate(0, num7);
                        // The touch region is opened around a run of 80 blanks on the row, and the
                        // entry text is printed on that row afterwards from column num6.
                        OD.FrmOM.axOman.TouchStart(100 + num7, num5 + num, 0, "");
                        OD.FrmOM.axOman.repeatsequence(80, " ");
                        OD.FrmOM.axOman.TouchStop();
                        OD.FrmOM.axOman.Locate(num6, num7);
                        OD.FrmOM.axOman.selectfont(0);
                        OD.FrmOM.axOman.printoem(dicGang.Value);
                        int num9 = num7;
                        num7 = num9 + 1;
                        // After the eighth row num7 becomes 9 and the loop stops, leaving row 9
                        // for the buttons; further entries are not drawn.
                        if (num7 > 8)
                        {
                            break;
                        }
                    }
                    OD.FrmOM.axOman.Locate(0, 9);
                    OD.FrmOM.axOman.TouchButton(3, 23, num3, 0, "", "C");
                    // Button 24 is drawn only when IsGangVisible is set, while buttons 23 and 25
                    // are always drawn.
                    if (OD.OMDaten.IsGangVisible)
                        OD.FrmOM.axOman.TouchButton(3, 24, num3, 0, "", "G-VOR");
                    OD.FrmOM.axOman.Locate(17, 9);
                    OD.FrmOM.axOman.TouchButton(3, 25, num3, 0, "", "G-OK");
                    OD.FrmOM.axOman.TouchEnable();
                    OD.FrmOM.axOman.getstring(255, 255, 0);
                }
                catch (Exception)
                {
                }
                finally
                {
                    OD.FrmOM.axOman.closedevice(OD.Serial);
                }
            }
        }

        public void KasseAnforderungMBOX(GalvoniaDevice OD)
        {
            throw new System.NotImplementedException();
        }

        public void KasseAnforderungDBOX(GalvoniaDevice OD)
        {
            throw new System.NotImplementedException();
        }

        public void KasseSetMBOX(GalvoniaDevice OD)
        {
            clsHelpFunc.ShowMessageBox(OD);
        }

        /// <summary>
        /// Handles one key code per call. 23 leaves without writing, 24 and 25 write the marked
        /// key, and 101 to 129 mark a row. The checks are separate ifs, but their values do not
        /// overlap, so at most one branch runs.
        /// </summary>
        public void TouchButtonPressed(GalvoniaDevice OD)
        {
            if (OD.OMDaten.KeyCode == 23)
            {
                // Clears the window and mask flags and re-runs InitOM, and nothing is written.
                OD.GetBonierfenster.BonierfensterAktiv = false;
                OD.OMDaten.CreateMaskOK = false;
                OD.OMDaten.IsGangEnabled = false;
                clsHelpFunc.InitOM(OD);
            }
            if (OD.OMDaten.KeyCode == 24)
            {
                // With nothing marked, the device is only reopened and re-armed for touch, so the
                // list stays up and waits for a row tap.
                if (!string.IsNullOrEmpty(_Artikelnummer))
                {
                    OD.OMDaten.IsProduktInfo = false;
                    OD.GetBonierfenster.BonierfensterAktiv = false;
                    OD.OMDaten.CreateMaskOK = false;
                    // G-VOR writes the marked key with OD.OMDaten.TiposGang and passes "1" to
                    // WriteBonierungGang.
                    GalvoniaBonierung galvoniaBonierung = new GalvoniaBonierung(1, _Artikelnummer, false, OD.OMDaten.TiposGang, false, string.Empty);
                    galvoniaBonierung.WriteBonierungGang(OD, "1");
                    OD.OMDaten.IsGangEnabled = false;
                }
                else
                {
                    OD.FrmOM.axOman.opendevice(OD.Serial, 16);
                    OD.FrmOM.axOman.TouchEnable();
                    OD.FrmOM.axOman.getstring(255, 255, 0);
                    OD.FrmOM.axOman.closedevice(OD.Serial);
                }
            }
            if (OD.OMDaten.KeyCode == 25)
            {
                if (!string.IsNullOrEmpty(_Artikelnummer))
                {
                    OD.OMDaten.IsProduktInfo = false;
                    OD.GetBonierfenster.BonierfensterAktiv = false;
                    OD.OMDaten.CreateMaskOK = false;
                    OD.OMDaten.IsGangEnabled = false;
                    // This is the same write as key 24, but with a fixed "00000" in place of
                    // TiposGang and "0" as the WriteBonierungGang argument, and IsGangEnabled is
                    // cleared before the write rather than after it.
                    GalvoniaBonierung galvoniaBonierung2 = new GalvoniaBonierung(1, _Artikelnummer, false, "00000", false, string.Empty);
                    galvoniaBonierung2.WriteBonierungGang(OD, "0");
                }
                else
                {
                    OD.FrmOM.axOman.opendevice(OD.Serial, 16);
                    OD.FrmOM.axOman.TouchEnable();
                    OD.FrmOM.axOman.getstring(255, 255, 0);
                    OD.FrmOM.axOman.closedevice(OD.Serial);
                }
            }
            checked
            {
                // The key minus 100 gives the row, so 103 gives 3. The loop then counts entries in
                // the same order as CreateMask to reach the third one.
                if (OD.OMDaten.KeyCode > 100 && OD.OMDaten.KeyCode < 130)
                {
                    int num = OD.OMDaten.KeyCode - 100;
                    int num2 = 1;
                    foreach (global::System.Collections.Generic.KeyValuePair<int, string> dicGang in OD.OMDaten.DicGaenge)
                    {
                        if (num2 == num)
                        {
                            OD.FrmOM.axOman.opendevice(OD.Serial, 16);
                            // The new row is toggled first and the old one second, which moves the
                            // highlight. Tapping the row that is already marked toggles it twice,
                            // so it stays marked and the same key is stored again.
                            OD.FrmOM.axOman.toggleline(num);
                            // The entry key is formatted with at least five digits, so key 7
                            // becomes "00007"; keys above 99999 keep all their digits.
                            _Artikelnummer = string.Format("{0:D5}", dicGang.Key);
                            if (_oldIndex > 0)
                                OD.FrmOM.axOman.toggleline(_oldIndex);
                            _oldIndex = num;
                            OD.FrmOM.axOman.getstring(255, 255, 0);
                            OD.FrmOM.axOman.closedevice(OD.Serial);
                        }
                        int num3 = num2;
                        num2 = num3 + 1;
                    }
                }
            }
        }

        public void NumpadClosed(GalvoniaDevice OD)
        {
            throw new System.NotImplementedException();
        }

        public void HandleDaten(GalvoniaDevice OD)
        {
        }

        public void TouchMenuCard(GalvoniaDevice OD)
        {
            throw new System.NotImplementedException();
        }

        public IGalvoniaState ReturnState()
        {
            throw new System.NotImplementedException();
        }
    }
}
