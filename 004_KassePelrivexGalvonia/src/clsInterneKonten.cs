/*
 * Shows the lines of OMList as a selectable list file named INTR on the device and reports the
 * chosen line back through GalvoniaFilePCOM. CreateMask rebuilds the list only when OMList differs
 * from the copy kept in vglList; otherwise it shows the stored list again. HandleDaten later maps
 * ListIndex back to the first '|' field of the same OMList line, and message-box and dialog
 * requests are answered by writing to OD.WS.
 */
using AxEldaTor;
using System;
using System.Collections.Generic;
using System.Linq;

namespace KassePelrivexGalvonia
{
    public class clsInterneKonten : IGalvoniaState
    {
        private GalvoniaDevice _OD;
        /// <summary>
        /// isLoaded and vglList together cache the last list sent to the device. vglList is the
        /// OMList copy the list was built from, and isLoaded says the INTR list file still matches
        /// it.
        /// </summary>
        private bool isLoaded = false;
        private List<string> vglList = null;

        public clsInterneKonten(GalvoniaDevice OD)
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
            bool flag = false;
            try
            {
                // An empty list is answered with "C" at once and the device is never opened, so
                // flag stays false and the finally does not close it.
                if (OD.OMDaten.OMList.Count == 0)
                {
                    GalvoniaFilePCOM.WriteGalvoniaFile("C", OD.WS);
                    return;
                }
                // A different count or any single differing line clears isLoaded. For example, an
                // earlier ["1|A","2|B"] against ["1|A","2|C"] fails at index 1. On the first call
                // vglList is null and isLoaded is still false, so the list is built.
                if (vglList != null)
                {
                    if (vglList.Count == OD.OMDaten.OMList.Count)
                    {
                        for (int i = 0; i < OD.OMDaten.OMList.Count; i++)
                        {
                            if (vglList[i].ToString() != OD.OMDaten.OMList[i].ToString())
                            {
                                isLoaded = false;
                                break;
                            }
                        }
                    }
                    else
                    {
                        isLoaded = false;
                    }
                }
                // flag is set just before opening, so the finally closes the device only when this
                // call opened it.
                flag = true;
                OD.FrmOM.axOman.opendevice(OD.Serial, 16);
                OD.FrmOM.axOman.flushkeyboard();
                OD.FrmOM.axOman.CLS();
                OD.FrmOM.axOman.TouchReset();
                if (!isLoaded)
                {
                    OD.FrmOM.axOman.ListfileOpen("INTR");
                    OD.FrmOM.axOman.SetListType(1, 0, 0, 1);
                    OD.FrmOM.axOman.printoem("INTERNE KONTEN" + Convert.ToChar(13).ToString());
                    vglList = new List<string>();
                    foreach (string item in OD.OMDaten.OMList)
                    {
                        vglList.Add(item);
                        // Only the second '|' field is shown, trimmed and left-padded to two
                        // characters, with a carriage return after each entry. A line without '|'
                        // throws, the error is logged and isLoaded stays false, so the next call
                        // rebuilds the list.
                        string[] array = item.Split('|');
                        string text = array[1].Trim();
                        OD.FrmOM.axOman.SetEntryType(1, 0, 0, 0);
                        OD.FrmOM.axOman.printoem(text.PadLeft(2) + Convert.ToChar(13).ToString());
                    }
                    OD.FrmOM.axOman.ListfileClose();
                    isLoaded = true;
                }
                // The stored list is shown on every call, whether it was just rebuilt or reused.
                OD.FrmOM.axOman.ListfileShow("INTR", 1, 0, 0);
                OD.FrmOM.axOman.getstring(255, 255, 0);
            }
            catch (Exception ex)
            {
                WriteLog.OnLogFileEvent(new object(), new LogFileArgs(ex, "CreateMask", ex.Message, "clsInterneKonten"));
            }
            finally
            {
                if (flag)
                {
                    OD.FrmOM.axOman.closedevice(OD.Serial);
                }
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
            WriteLog.WriteLogFile("TouchButtonPressed:" + OD.WS + " DboxInterneKonten");
        }

        public void NumpadClosed(GalvoniaDevice OD)
        {
            WriteLog.WriteLogFile("NumpadClosed:" + OD.WS + " DboxInterneKonten");
        }

        public IGalvoniaState ReturnState()
        {
            WriteLog.WriteLogFile("ReturnState: DboxInterneKonten");
            return this;
        }

        public void HandleDaten(GalvoniaDevice OD)
        {
            try
            {
                // Key 99 answers "C". Any other key sends the first '|' field of the selected
                // OMList line, padded right to four characters, so "7|X" gives "7   ". An
                // out-of-range ListIndex throws, the error is logged, and nothing is written.
                if (OD.OMDaten.KeyCode == 99)
                {
                    GalvoniaFilePCOM.WriteGalvoniaFile("C", OD.WS);
                    return;
                }
                string[] array = OD.OMDaten.OMList[OD.OMDaten.ListIndex].Split('|');
                GalvoniaFilePCOM.WriteGalvoniaFile(array[0].PadRight(4), OD.WS);
            }
            catch (Exception ex)
            {
                WriteLog.OnLogFileEvent(new object(), new LogFileArgs(ex, "HandleDaten", ex.Message, "clsInterneKonten"));
            }
        }

        public void TouchMenuCard(GalvoniaDevice OD)
        {
            WriteLog.WriteLogFile("TouchMenuCard:" + OD.WS + " DboxInterneKonten");
            throw new Exception("The method or operation is not implemented.");
        }
    }
}
