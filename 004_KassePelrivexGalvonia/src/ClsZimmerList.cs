/*
 * Shows OMList entries as a two-column touch list and sends the chosen entry back under the
 * workstation id. CreateMask checks Daten2 for BUDISP, stores the result in isBudisp and picks the
 * column order from it. It then writes every entry into the list file ZIMM, shows it and waits for
 * input. HandleDaten later uses the same flag and OMList to build the reply, so CreateMask must
 * run first for the reply to match the shown layout.
 */
using System;
using System.Collections.Generic;

namespace KassePelrivexGalvonia
{
    public class clsZimmerList:  KassePelrivexGalvonia.IGalvoniaState
    {
        private GalvoniaDevice _OD;
        /// <summary>
        /// Set by CreateMask and read by HandleDaten; it stays false until the first CreateMask
        /// call.
        /// </summary>
        private bool isBudisp = false;
        public clsZimmerList(GalvoniaDevice OD)
        {
            _OD = OD;
        }
        public void PowerOn(GalvoniaDevice OD)
        {
            clsHelpFunc.InitOM(OD);
        }

        public void PowerOff(GalvoniaDevice OD)
        {

        }

        public void CreateMask(GalvoniaDevice OD)
        {
            try
            {
                // The flag is read from the stored _OD, not from the OD parameter.
                if(_OD.OMDaten.Daten2=="BUDISP")
                    isBudisp=true;
                else
                    isBudisp=false;
                OD.FrmOM.axOman.opendevice(OD.Serial, 16);
                OD.FrmOM.axOman.clrscr();
                OD.FrmOM.axOman.TouchReset();
                OD.FrmOM.axOman.ListfileOpen("ZIMM");
                OD.FrmOM.axOman.SetListType(1, 0, 0, 1);
                OD.FrmOM.axOman.printoem("Zimmer" + Convert.ToChar(13));
                int z = 0;
                foreach (string List in OD.OMDaten.OMList)
                {
                    string[] zeile = List.Split('|');
                    string zimmer,name;
                    // The BUDISP layout swaps the columns: entry "101|X" is shown as "X", a tab,
                    // "101" instead of "101", a tab, "X".
                    if (isBudisp)
                    {
                        name = zeile[1].Trim();
                        zimmer = zeile[0].Trim();
                        if (z == 0)//fett für den ersten Eintrag
                            OD.FrmOM.axOman.SetEntryType(1, 0, 0, 1);
                        else
                            OD.FrmOM.axOman.SetEntryType(1, 0, 0, 0);
                        OD.FrmOM.axOman.printoem(name + clsHelpFunc.ListTab(5) + zimmer + Convert.ToChar(13));
                    }
                    else
                    {
                        zimmer = zeile[0].Trim();
                        name = zeile[1].Trim();
                        if (z == 0)//fett für den ersten Eintrag
                            OD.FrmOM.axOman.SetEntryType(1, 0, 0, 1);
                        else
                            OD.FrmOM.axOman.SetEntryType(1, 0, 0, 0);
                        OD.FrmOM.axOman.printoem(zimmer + clsHelpFunc.ListTab(5) + name + Convert.ToChar(13));
                    }
                    z++;
                }
                OD.FrmOM.axOman.ListfileClose();
                OD.FrmOM.axOman.ListfileShow("ZIMM", 1, 0, 0);
                OD.FrmOM.axOman.getstring(255, 255, 0);
            }
            catch (Exception ex)
            {
                // An entry without a '|' throws on zeile[1]. The loop stops, ListfileClose and
                // ListfileShow are skipped, and the error is logged, while finally still closes
                // the device.
                WriteLog.OnLogFileEvent(new object(), new LogFileArgs(ex, "CreateMask", ex.Message, "clsZimmerList"));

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
        /// Every touch button gives the same reply "C"; the key code is not checked.
        /// </summary>
        public void TouchButtonPressed(GalvoniaDevice OD)
        {
            WriteLog.WriteLogFile("TouchButtonPressed:" + OD.WS + " ZimmerList");
            GalvoniaFilePCOM.WriteGalvoniaFile("C", OD.WS);
        }

        public void NumpadClosed(GalvoniaDevice OD)
        {
            WriteLog.WriteLogFile("TouchButtonPressed" + OD.WS + " ZimmerList");
            throw new Exception("The method or operation is not implemented.");
        }

        public IGalvoniaState ReturnState()
        {
            return this;

        }

        public void HandleDaten(GalvoniaDevice OD)
        {
            OD.OMDaten.BonierMenge = string.Empty;
            // A key code of 99 answers "C" without reading the list.
            if (OD.OMDaten.KeyCode == 99)
            {
                GalvoniaFilePCOM.WriteGalvoniaFile("C", OD.WS);
            }
            else
            {
                // The BUDISP reply is field 1 trimmed and left-padded to six characters, a '|' and
                // field 4 trimmed. For example "a|101|b|c|7" sends "   101|7", so such entries
                // need at least five fields.
                if (isBudisp)
                {
                    string[] zeile = OD.OMDaten.OMList[OD.OMDaten.ListIndex].Split('|');
                    GalvoniaFilePCOM.WriteGalvoniaFile(zeile[1].Trim().PadLeft(6) + "|" + zeile[4].Trim(), OD.WS);
                }
                else
                {
                    string[] zeile = OD.OMDaten.OMList[OD.OMDaten.ListIndex].Split('|');
                    // Otherwise the reply is field 0 of the selected entry, trimmed.
                    GalvoniaFilePCOM.WriteGalvoniaFile(zeile[0].Trim(), OD.WS);
                }
            }
        }

        public void TouchMenuCard(GalvoniaDevice OD)
        {
            WriteLog.WriteLogFile("TouchMenuCard:" + OD.WS + " ZimmerList");
            throw new Exception("The method or operation is not implemented.");
        }
    }
}
