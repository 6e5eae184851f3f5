/*
 * Implements the login step of the device state pattern behind IGalvoniaState, where each handler
 * receives the device and drives either its display control or the workstation's file exchange.
 * PowerOn hands initialisation to the shared helper. CreateMask opens the device, runs a stored
 * macro and closes the device again. Message-box and dialog requests are answered by writing into
 * the workstation's exchange file. When the numpad closes, the mask is either redrawn or the
 * entered data is forwarded and the returned article list is loaded onto the device.
 */
using System;
using System.Collections.Generic;

namespace KassePelrivexGalvonia
{
    public class clsAnmeldung : IGalvoniaState
    {
        GalvoniaDevice _OD;
        public clsAnmeldung(GalvoniaDevice OD)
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
            // closedevice sits in finally, so the device is released even when opendevice or
            // runmacro throws; errors are only logged, so callers never see them.
            try
            {
                //Verarbeitungszentrale öffnen und initialisieren
                OD.FrmOM.axOman.opendevice(OD.Serial, 16);
                OD.FrmOM.axOman.runmacro(54);
            }
            catch (Exception e)
            {
                WriteLog.OnLogFileEvent(new object(), new LogFileArgs(e,"CreateMask",e.Message,"clsAnmeldung"));
            }
            finally
            {
                OD.FrmOM.axOman.closedevice(OD.Serial);
            }
        }
        
        public void PowerOff(GalvoniaDevice OD)
        {
            WriteLog.WriteLogFile("POWER OFF",OD.GetState()); 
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
        
        public void TouchButtonPressed(GalvoniaDevice OD)
        {
        }
        
        public void NumpadClosed(GalvoniaDevice OD)
        {
            // With empty data the login mask is simply redrawn and nothing is written to the
            // exchange file.
            if (OD.OMDaten.Daten == string.Empty)
            {
                CreateMask(OD);
            }
            else
            {
                GalvoniaFilePCOM.WriteGalvoniaFile(OD.OMDaten.Daten,OD.WS);
                clsVariablen.showTischplan = true;
                // The article list is copied and loaded only when reading the workstation's
                // article file succeeds; on false the table-plan flag stays set and the device
                // keeps its current list.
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
            WriteLog.WriteLogFile("HandleDaten:" + OD.WS + " Anmeldung");
            throw new Exception("The method or operation is not implemented.");
        }
        
        public void TouchMenuCard(GalvoniaDevice OD)
        {
            WriteLog.WriteLogFile("TouchMenuCard:" + OD.WS + " Anmeldung");
            throw new Exception("The method or operation is not implemented.");
        }
        #endregion
    }
}
