/*
 * Display device state that shows a list on the device and sends the chosen row back to the
 * register. CreateMask opens the device, clears the screen, touch and keyboard input, shows the
 * list file GAXY and starts input. HandleDaten answers with CANCELGA for key code 99, or otherwise
 * with two fields of the row at OD.OMDaten.ListIndex.
 */
using System;
using System.Collections.Generic;

using System.Windows.Forms;

namespace KassePelrivexGalvonia
{
    public class clsGaesteListe : IGalvoniaState
    {
        private GalvoniaDevice _OD;

        public clsGaesteListe(GalvoniaDevice OD)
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
                // Programmieradressierung
                OD.FrmOM.axOman.opendevice(OD.Serial, 16);

                OD.FrmOM.axOman.clrscr();

                OD.FrmOM.axOman.TouchReset();

                OD.FrmOM.axOman.flushkeyboard();

                // den liste ausgeben
                OD.FrmOM.axOman.ListfileShow("GAXY", 1, 0, 0);
                OD.FrmOM.axOman.getstring(255, 255, 0);

            }
            catch (Exception ex)
            {
 
                WriteLog.OnLogFileEvent(new object(), new LogFileArgs(ex, "CreateMask", ex.Message, "clsGaesteListe"));
            } 
            finally
            {
                // The finally closes the device whether or not a step threw, and failures are only
                // logged.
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
            WriteLog.WriteLogFile("TouchButtonPressed:" + OD.WS + " ZimmerList");
            throw new Exception("The method or operation is not implemented.");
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

        /// <summary>
        /// Rows come from HashGaListen under the key Daten2 when that table exists, otherwise from
        /// GaList. Each row is split on '|' and fields 0 and 2 are joined again, e.g. "a|b|c" gives
        /// "a|c". A row with fewer than three fields throws, and with no catch the exception leaves
        /// this method.
        /// </summary>
        public void HandleDaten(GalvoniaDevice OD)
        {
            if (OD.OMDaten.KeyCode == 99)
            {
                GalvoniaFilePCOM.WriteGalvoniaFile("CANCELGA", OD.WS);
            }
            else
            {
                if (OD.OMDaten.HashGaListen != null)
                {
                    // If the entry is not a List<string>, the as cast yields null and the indexing
                    // on the next line throws.
                    System.Collections.Generic.List<string> tisch = OD.OMDaten.HashGaListen[OD.OMDaten.Daten2] as System.Collections.Generic.List<string>;

                    string[] teilen1 = tisch[OD.OMDaten.ListIndex].Split('|');

                    GalvoniaFilePCOM.WriteGalvoniaFile(teilen1[0] + "|" + teilen1[2], OD.WS);
                }
                else
                {
                    string[] teilen = OD.OMDaten.GaList[OD.OMDaten.ListIndex].Split('|');

                    GalvoniaFilePCOM.WriteGalvoniaFile(teilen[0] + "|" + teilen[2], OD.WS);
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
