/*
 * Shows a bill correction list on the touch device and reports the chosen entry back under the
 * workstation id. CreateMask opens the device and writes every OMList entry into the list file
 * REKO. It then shows that list, waits for input and closes the device. HandleDaten later reads
 * the selected entry from the same OMList by ListIndex, so the list must stay unchanged between
 * the two calls. Replies go out through GalvoniaFilePCOM.WriteGalvoniaFile.
 */
using System;
using System.Collections.Generic;

namespace KassePelrivexGalvonia
{
    public class clsRekorr : KassePelrivexGalvonia.IGalvoniaState
    {
        private GalvoniaDevice _OD;

        public clsRekorr(GalvoniaDevice OD)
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
                // Each device call below needs the handle opened here, and closedevice at the end
                // releases it.
                OD.FrmOM.axOman.opendevice(OD.Serial, 16);
                OD.FrmOM.axOman.clrscr();
                OD.FrmOM.axOman.flushkeyboard();
                OD.FrmOM.axOman.TouchReset();
                OD.FrmOM.axOman.ListfileOpen("REKO");
                OD.FrmOM.axOman.SetListType(0, 0, 0, 0);
                // Every printoem line ends in a carriage return (char 13), which ends one list
                // entry; this first line is the list heading.
                OD.FrmOM.axOman.printoem("Rechnungskorrektur" + Convert.ToChar(13));
                int z = 0;
                foreach (string List in OD.OMDaten.OMList)
                {
                    string[] zeile = List.Split('|');
                    // Entries are split on '|': field 0 is printed as an integer, fields 1 and 3
                    // are divided by 100, and field 2 is trimmed. For example "12|1550|Text|300"
                    // prints 12, a tab, "15.50 ", a tab and "Text3.00". The decimal separator
                    // comes from the current culture. An entry with fewer than four fields throws
                    // and ends in the catch below.
                    double betrag = Math.Round(Double.Parse(zeile[1]) / 100, 2);
                    string tischnummer = String.Format("{0:d}", Int32.Parse(zeile[0]));
                    // PadRight only fills short amounts up to six characters; longer ones are
                    // printed whole.
                    string wert = String.Format("{0:F}", betrag).PadRight(6, ' ');
                    string listzeile = zeile[2].Trim();
                    string datamit = String.Format("{0:F}", (double)(Double.Parse(zeile[3]) / 100));
                    OD.FrmOM.axOman.printoem(tischnummer + clsHelpFunc.ListTab(6) + wert + clsHelpFunc.ListTab(10) + listzeile + datamit + Convert.ToChar(13));
                    z++;
                }
                OD.FrmOM.axOman.ListfileClose();


                OD.FrmOM.axOman.ListfileShow("REKO", 1, 0, 0);
                OD.FrmOM.axOman.getstring(255, 255, 0);
                OD.FrmOM.axOman.closedevice(OD.Serial);

            }
            catch (Exception ex)
            {
                WriteLog.OnLogFileEvent(new object(), new LogFileArgs(ex, "CreateMask", ex.Message, "clsRekorr"));

            }
        }

        public void KasseAnforderungMBOX(GalvoniaDevice OD)
        {
            GalvoniaFilePCOM.WriteGalvoniaFile(OD.OMDaten.MSGBoxDaten, OD.WS);
        }

        public void KasseAnforderungDBOX(GalvoniaDevice OD)
        {
            WriteLog.WriteLogFile("KasseAnforderungDbox:" + OD.WS + " Rekorr");
            throw new Exception("The method or operation is not implemented.");
        }

        public void KasseSetMBOX(GalvoniaDevice OD)
        {
            clsHelpFunc.ShowMessageBox(OD);
        }

        public void TouchButtonPressed(GalvoniaDevice OD)
        {
            WriteLog.WriteLogFile("TouchButtonPressed:" + OD.WS + " Rekorr");
            throw new Exception("The method or operation is not implemented.");
        }

        public void NumpadClosed(GalvoniaDevice OD)
        {
            WriteLog.WriteLogFile("NumpadClosed:" + OD.WS + " Rekorr");
            throw new Exception("The method or operation is not implemented.");
        }

        public void HandleDaten(GalvoniaDevice OD)
        {
            // BonierMenge is cleared before either reply, so no quantity carries over from an
            // earlier state.
            OD.OMDaten.BonierMenge = string.Empty;
            // A key code of 99 answers "C" and returns before the list is touched, so ListIndex is
            // not needed in that case.
            if (OD.OMDaten.KeyCode == 99)
            {
                GalvoniaFilePCOM.WriteGalvoniaFile("C", OD.WS);
                return;
            }
            // Here field 0 is parsed as a 64-bit bill number and field 1 as the table number,
            // which is stored on OMDaten.
            string[] zeile = OD.OMDaten.OMList[OD.OMDaten.ListIndex].Split('|');

            long rechnungsnummer = Int64.Parse(zeile[0]);
            OD.OMDaten.Tischnummer = Int64.Parse(zeile[1]);
            // ListIndex is zero-based; the reply uses the 1-based position.
            int index = OD.OMDaten.ListIndex + 1;
            // The global ShowDboxRedispAlt flag picks the reply. Bill 4711 is sent as "004711";
            // otherwise ListIndex 2 is sent as "AENDERN" with "03".
            if (clsVariablen.ShowDboxRedispAlt)
            {
                GalvoniaFilePCOM.WriteGalvoniaFile(string.Format("{0:D6}", rechnungsnummer), OD.WS);

            }
            else
            {
                GalvoniaFilePCOM.WriteGalvoniaFile("AENDERN", string.Format("{0:D2}", index), OD.WS);
            }
        }

        /// <summary>
        /// The same instance is returned, so the state keeps its fields.
        /// </summary>
        public IGalvoniaState ReturnState()
        {

            return this;
        }

        public void TouchMenuCard(GalvoniaDevice OD)
        {
            WriteLog.WriteLogFile("TouchMenuCard:" + OD.WS + " Rekorr");
            throw new Exception("The method or operation is not implemented.");
        }
    }
}
