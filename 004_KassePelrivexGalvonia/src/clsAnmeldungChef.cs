/*
 * Implements the chef login state. When the data holds "SHOWBD", CreateMask shows the list file
 * "BDXX" for a selection; otherwise it draws a name line and an empty code field for touch input.
 * Touch keys are collected into the private code buffer, which lives as long as this state object
 * and is cleared whenever key 28, 27 or 29 sends a reply. Each reply goes to the workstation's
 * exchange file through GalvoniaFilePCOM, and a selection from the list is answered in
 * HandleDaten.
 */
using System;
using System.Collections.Generic;

namespace KassePelrivexGalvonia
{
    public class clsAnmeldungChef : IGalvoniaState
    {
        GalvoniaDevice _OD;
        /// <summary>
        /// Characters from TouchButtonPressed accumulate here across calls and are reset after each
        /// reply, so the next entry starts empty.
        /// </summary>
        private string code = string.Empty;
        public clsAnmeldungChef(GalvoniaDevice OD)
        {
            _OD = OD;
        }
        
        #region IGalvoniaState Member
        
        public void PowerOn(GalvoniaDevice OD)
        {
            clsHelpFunc.InitOM(OD);
        }

        public void CreateMask(GalvoniaDevice OD)
        {
            // The value "SHOWBD" selects the list view instead of being printed as a name; Daten
            // is cleared in finally so the next CreateMask draws the name/code mask.
            if (OD.OMDaten.Daten == "SHOWBD")
            {
                try
                {
                    OD.FrmOM.axOman.opendevice(OD.Serial, 16);
                    OD.FrmOM.axOman.clrscr();
                    OD.FrmOM.axOman.TouchReset();
                    OD.FrmOM.axOman.flushkeyboard();
                    OD.FrmOM.axOman.ListfileShow("BDXX", 1, 0, 0);
                    OD.FrmOM.axOman.getstring(255,255,0);
                }
                catch (Exception e)
                {
                    WriteLog.OnLogFileEvent(new object(), new LogFileArgs(e, "CreateMask", e.Message, "clsBDList"));
                }
                finally
                {
                    OD.FrmOM.axOman.closedevice(OD.Serial);
                    OD.OMDaten.Daten = string.Empty;
                }
            }
            else
            {
                try
                {
                    //Verarbeitungszentrale öffnen und initialisieren
                    OD.FrmOM.axOman.opendevice(OD.Serial, 16);
                    OD.FrmOM.axOman.runmacro(113);
                    OD.FrmOM.axOman.Locate(3, 0);
                    OD.FrmOM.axOman.printoem("Name: " + OD.OMDaten.Daten);
                    OD.FrmOM.axOman.Locate(3, 1);
                    OD.FrmOM.axOman.printoem("Code: ");
                    OD.FrmOM.axOman.TouchEnable();
                    // Opens an edit field of length 15 with an empty default, after touch input
                    // has been enabled.
                    OD.FrmOM.axOman.editstring(255, 255, 15, string.Empty);
                }
                catch (Exception e)
                {
                    WriteLog.OnLogFileEvent(new object(), new LogFileArgs(e, "CreateMask", e.Message,"clsAnmeldung"));
                }
                finally
                {
                    OD.FrmOM.axOman.closedevice(OD.Serial);
                }
            }
        }

        public void PowerOff(GalvoniaDevice OD)
        {
            WriteLog.WriteLogFile("POWER OFF", OD.GetState());
        }
        
        public IGalvoniaState ReturnState()
        {
            return this;
        }
        
        public void KasseAnforderungMBOX(GalvoniaDevice OD)
        {
            GalvoniaFilePCOM.WriteGalvoniaFile(OD.OMDaten.MSGBoxDaten, OD.WS);
        }
        
        public void KasseAnforderungDBOX(GalvoniaDevice OD)
        {
            GalvoniaFilePCOM.WriteGalvoniaFile(@"OK", OD.WS);
        }

        public void KasseSetMBOX(GalvoniaDevice OD)
        {
            try
            {
                clsHelpFunc.ShowMessageBox(OD);
            }
            catch (Exception e)
            {
                WriteLog.OnLogFileEvent(new object(), new LogFileArgs(e, "KasseSetMBOX", e.Message,"frmOM"));

            }
        }
        
        public void GetString(GalvoniaDevice OD)
        {
            try
            {
                OD.FrmOM.axOman.opendevice(OD.Serial, 16);
                // Waits for input on the opened device and closes it in finally; failures are
                // logged by message only and are not rethrown.
                OD.FrmOM.axOman.getstring(255,255,0);
            }
            catch (Exception e)
            {
                WriteLog.WriteLogFile("GetString: " + e.Message);
            }
            finally
            {
                OD.FrmOM.axOman.closedevice(OD.Serial);
            }
        }
        
        public void TouchButtonPressed(GalvoniaDevice OD)
        {
            // The key code is converted to a character before the range check, so keys 44 to 57
            // are appended as their characters, e.g. code 49 adds "1".
            char cKey = Convert.ToChar(OD.OMDaten.KeyCode);
            if ((OD.OMDaten.KeyCode >= 44) && (OD.OMDaten.KeyCode <= 57))
            {
                code += cKey.ToString();
            }
            if (OD.OMDaten.KeyCode == 28)
            {
                int num = 0;
                // A buffer that is empty, non-numeric or outside int range becomes 0, so
                // confirming with nothing typed still sends "0000|".
                if (!int.TryParse(code, out num))
                    num = 0;

                // D4 pads to at least four digits: "42" is sent as "0042|", while "12345" stays
                // "12345|".
                GalvoniaFilePCOM.WriteGalvoniaFile(@"OK",(string.Format("{0:D4}",num))+"|", OD.WS);
                code = string.Empty;
            }
            if (OD.OMDaten.KeyCode == 27)
            {
                GalvoniaFilePCOM.WriteGalvoniaFile("C", OD.WS);
                code = string.Empty;
            }
            if (OD.OMDaten.KeyCode == 29)
            {
                GalvoniaFilePCOM.WriteGalvoniaFile(@"K-KEDISP", OD.WS);
                code = string.Empty;
            }
        }
        
        public void NumpadClosed(GalvoniaDevice OD)
        {
            if (OD.OMDaten.Daten == string.Empty)
            {
                CreateMask(OD);
            }
            else
            {
                GalvoniaFilePCOM.WriteGalvoniaFile(OD.OMDaten.Daten, OD.WS);
                clsVariablen.showTischplan = true;
                if(GalvoniaFilePCOM.ReadGalvoniaArtikelFile(OD.WS))
                {
                    OD.OMDaten.OMList = GalvoniaFilePCOM.List;
                    clsHelpFunc ch = new clsHelpFunc(OD);
                    ch.LadeArtikelToOM();
                }
            }
        }
        
        public void HandleDaten(GalvoniaDevice OD)
        {
            // Key code 99 answers with "C" instead of a selection.
            if (OD.OMDaten.KeyCode == 99) 
            {
                GalvoniaFilePCOM.WriteGalvoniaFile(@"C", OD.WS);
            }
            else
            {
                // The reply is built only from a BD list entry: its first '|' field is trimmed and
                // terminated by '|', e.g. "12 |Bar" gives "12|". With an empty list nothing is
                // written.
                if (OD.OMDaten.BdList.Count > 0)
                {
                    String[] sRaumBez = OD.OMDaten.BdList[OD.OMDaten.ListIndex].Split('|');
                    GalvoniaFilePCOM.WriteGalvoniaFile("OK", sRaumBez[0].Trim()+"|", OD.WS);
                }
             }
        }

        public void TouchMenuCard(GalvoniaDevice OD)
        {
            WriteLog.WriteLogFile("TouchMenuCard:" + OD.WS + " Anmeldung");
            throw new Exception("The method or operation is not implemented.");
        }
        #endregion
    }
}
