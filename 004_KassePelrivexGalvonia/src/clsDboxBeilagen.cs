/*
 * Drives the Beilagen screen in two modes chosen by Daten: a group list when Daten is
 * "BEILAGENGRUPPE", built as list file "DBGR", and otherwise a numbered list in "DBBE". CreateMask
 * builds the list file from OMList, shows it and opens input. HandleDaten later uses Daten2 to
 * tell the modes apart, takes the entry at ListIndex and either collects it in beilgruppe or books
 * it into ListBonierung, and writes its answer with GalvoniaFilePCOM. Because beilgruppe is shared
 * between the two calls, running CreateMask in group mode first is what starts each collection
 * empty.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
namespace KassePelrivexGalvonia
{
    public class clsDboxBeilagen : IGalvoniaState
    {
        private GalvoniaDevice _OD;
        private int GrenzMengeFixBeilagen = 0;
        private int vglMengeFixeBeilagen = 0;
        private List<string> beilgruppe = null;
        public clsDboxBeilagen(GalvoniaDevice OD)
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
            try
            {
                // The collection is recreated here, so entries from an earlier group list are
                // discarded before a new one is shown.
                if (OD.OMDaten.Daten == "BEILAGENGRUPPE")
                {
                    beilgruppe = new List<string>();
                    OD.FrmOM.axOman.opendevice(OD.Serial, 16);
                    OD.FrmOM.axOman.flushkeyboard();
                    OD.FrmOM.axOman.ListfileOpen("DBGR");
                    int MaxBez = 0;
                    int MaxPrice = 0;
                    // Column widths come from fields 5 and 6 of the first entry only; with an
                    // empty OMList both stay 0, and a non-numeric field makes int.Parse throw,
                    // which is logged and skips the rest of the mask.
                    if (OD.OMDaten.OMList.Count > 0)
                    {
                        string sitem = OD.OMDaten.OMList[0];
                        string[] pitem = sitem.Split('|');
                        MaxBez = int.Parse(pitem[5]);
                        MaxPrice = int.Parse(pitem[6]);
                    }
                    OD.FrmOM.axOman.SetListType(4, MaxBez, MaxPrice, 0);
                    // Each line ends with a carriage return (char 13), so the header and every
                    // entry become separate list lines.
                    OD.FrmOM.axOman.printoem("Beilagen" + Convert.ToChar(13));
                    foreach (string item in OD.OMDaten.OMList)
                    {
                        string[] props = item.Split('|');
                        OD.FrmOM.axOman.printoem(props[1].Trim() + Convert.ToChar(13));
                    }
                    OD.FrmOM.axOman.ListfileClose();
                    OD.FrmOM.axOman.ListfileShow("DBGR", 1, 0, 0);
                    OD.FrmOM.axOman.getstring(255, 255, 0);
                }
                else
                {
                    OD.FrmOM.axOman.opendevice(OD.Serial, 16);
                    OD.FrmOM.axOman.flushkeyboard();
                    OD.FrmOM.axOman.ListfileOpen("DBBE");
                    OD.FrmOM.axOman.SetListType(3, 0, 0, 0);
                    OD.FrmOM.axOman.printoem("Beilagen" + Convert.ToChar(13));
                    foreach (string item in OD.OMDaten.OMList)
                    {
                        string[] sHelper = item.Split('|');
                        // Parsing field 0 and formatting it again drops leading zeros, so "007" is
                        // shown as 7; a non-numeric field throws and ends the mask in the catch.
                        string nummer = string.Format("{0:d}", Int32.Parse(sHelper[0]));
                        OD.FrmOM.axOman.printoem(nummer + (clsHelpFunc.ListTab(4)) + sHelper[1].Trim() + Convert.ToChar(13));
                    }
                    OD.FrmOM.axOman.ListfileClose();
                    OD.FrmOM.axOman.ListfileShow("DBBE", 1, 0, 0);
                    OD.FrmOM.axOman.getstring(255, 255, 0);
                }
            }
            catch (Exception ex)
            {
                WriteLog.OnLogFileEvent(new object(), new LogFileArgs(ex, "CreateMask", ex.Message, "clsDboxBeilagen"));
            }
            finally
            {
                // Runs in every path, including when opendevice itself failed.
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
        /// <summary>
        /// Unlike KasseAnforderungMBOX, this ignores MSGBoxDaten and always shows the same fixed
        /// text in a box of type 4.
        /// </summary>
        public void KasseSetMBOX(GalvoniaDevice OD)
        {
            try
            {
                OD.FrmOM.axOman.opendevice(OD.Serial, 16);
                OD.FrmOM.axOman.flushkeyboard();
                OD.FrmOM.axOman.MsgBox(4, "Meldung", "Liste ohne Beilagen wird ignoriert!");
            }
            catch (Exception ex)
            {
                WriteLog.OnLogFileEvent(new object(), new LogFileArgs(ex, "ShowMessageBox", ex.Message, "clsHelpFunc"));
            }
            finally
            {
                OD.FrmOM.axOman.closedevice(OD.Serial);
            }
        }
        public void TouchButtonPressed(GalvoniaDevice OD)
        {
            WriteLog.WriteLogFile("TouchButtonPressed:" + OD.WS + " DboxBeilagen");
            throw new Exception("The method or operation is not implemented.");
        }
        public void NumpadClosed(GalvoniaDevice OD)
        {
            WriteLog.WriteLogFile("NumpadClosed:" + OD.WS + " DboxBeilagen");
            throw new Exception("The method or operation is not implemented.");
        }
        public IGalvoniaState ReturnState()
        {
            WriteLog.WriteLogFile("ReturnState: DboxBeilagen");
            throw new Exception("The method or operation is not implemented.");
        }
        public void HandleDaten(GalvoniaDevice OD)
        {
            try
            {
                // KeyCode 99 ends input without taking an entry: the answer is "C" for the group
                // list and "OK" otherwise.
                if (OD.OMDaten.KeyCode == 99)
                {
                    if (OD.OMDaten.Daten2 == "DBGR")
                    {
                        GalvoniaFilePCOM.WriteGalvoniaFile("C", OD.WS);
                    }
                    else
                        GalvoniaFilePCOM.WriteGalvoniaFile("OK", OD.WS);

                    _OD.OMDaten.BonierMenge = string.Empty;

                }
                else
                {
                    if (OD.OMDaten.Daten2 == "DBGR")
                    {
                        string[] p = OD.OMDaten.OMList[OD.OMDaten.ListIndex].Split('|');
                        if (beilgruppe == null)
                            beilgruppe = new List<string>();

                        // Example: BonierMenge "2" with field 0 "12" gives "00002|12|", and an
                        // empty quantity gives "00000|12|"; PadLeft never truncates, so a longer
                        // quantity is kept whole.
                        string item = OD.OMDaten.BonierMenge.Trim().PadLeft(5, '0') + "|" + p[0] + "|";
                        beilgruppe.Add(item);
                        // Only KeyCode 0 sends the whole collected list; any other code except 99
                        // only adds the entry and waits for more.
                        if (OD.OMDaten.KeyCode == 0)
                        {
                            GalvoniaFilePCOM.WriteGalvoniaFile("OK", beilgruppe, OD.WS);
                        }
                    }
                    else
                    {
                        //BonierMenge, WGKurzform, isBeilage, Artikelnummer, neuerBonierArtikel (ersetzt alten)
                        string[] p = OD.OMDaten.OMList[OD.OMDaten.ListIndex].Split('|');
                        // int.Parse throws on an empty or non-numeric BonierMenge; the catch then
                        // logs it, and the clearing at the end of the try is skipped, so the
                        // quantity stays set.
                        GalvoniaBonierung bonierung = new GalvoniaBonierung(int.Parse(OD.OMDaten.BonierMenge), p[0].Trim(), true, p[3].Trim(), true, OD.OMDaten.OMKartenZuOrdnung);
                        // Cleared right after use, so this value reaches only one booking.
                        OD.OMDaten.OMKartenZuOrdnung = string.Empty;
                        // Without a ListBonierung the booking is dropped, yet KeyCode 0 still
                        // sends "OK".
                        if (OD.OMDaten.ListBonierung != null)
                        {
                            OD.OMDaten.ListBonierung.Add(bonierung);
                        }
                        if (OD.OMDaten.KeyCode == 0)
                            GalvoniaFilePCOM.WriteGalvoniaFile("OK", OD.WS);
                    }

                }
                // Clears BonierMenge on _OD, the device passed to the constructor, not on the OD
                // argument.
                _OD.OMDaten.BonierMenge = string.Empty;
            }
            catch (Exception ex)
            {
                WriteLog.OnLogFileEvent(new object(), new LogFileArgs(ex, "HandleDaten", ex.Message, "clsDboxBeilagen"));
            }
        }
        public void TouchMenuCard(GalvoniaDevice OD)
        {
            try
            {
                OD.FrmOM.axOman.opendevice(OD.Serial, 16);
                // Calls getstring with the same arguments that CreateMask ends with; the list is
                // not rebuilt.
                OD.FrmOM.axOman.getstring(255, 255, 0);
            }
            catch (Exception ex)
            {
                WriteLog.OnLogFileEvent(new object(), new LogFileArgs(ex, "TouchMenuCard", ex.Message, "clsDboxBeilagen"));
            }
            finally
            {
                OD.FrmOM.axOman.closedevice(OD.Serial);
            }
        }
    }
}
