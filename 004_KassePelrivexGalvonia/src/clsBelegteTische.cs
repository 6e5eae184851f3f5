/*
 * Implements the occupied-tables state. CreateMask builds the list file "BLTI" from
 * OD.OMDaten.OMList, one row per '|'-separated entry, then shows it and waits for a choice.
 * HandleDaten turns the chosen row into a table number, stores it on the device data and sends it
 * zero-padded to the workstation, or sends "C" for key 99. Touch buttons also answer "C", and
 * message-box requests go through the same helper and exchange file as the login states.
 */
using System;

namespace KassePelrivexGalvonia
{
    public class clsBelegteTische : IGalvoniaState
    {
        GalvoniaDevice _OD;
        public clsBelegteTische(GalvoniaDevice OD)
        {
            _OD = OD;
        }

        #region IGalvoniaState Member
        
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
            // err records that opendevice succeeded, so finally closes only a device that was
            // actually opened; the early return for an empty list leaves it false.
            bool err = false;
            try
            {
                if (OD.OMDaten.OMList.Count == 0)
                {
                    // With no open tables the state replies "C" right away and never touches the
                    // device.
                    GalvoniaFilePCOM.WriteGalvoniaFile(@"C", OD.WS);
                    return; 
                }
                //Verarbeitungszentrale öffnen und initialisieren
                OD.FrmOM.axOman.opendevice(OD.Serial, 16);
                err = true;
                //--------Allocate Space and Register File----------------------------------
                OD.FrmOM.axOman.clrscr();
                OD.FrmOM.axOman.ListfileOpen("BLTI");
                OD.FrmOM.axOman.SetListType(0, 0, 0, 0);
                // Convert.ToChar(13) is a carriage return, which ends the header and each row of
                // the list file.
                OD.FrmOM.axOman.printoem("Offene Tische" + Convert.ToChar(13).ToString());
                foreach (String s in OD.OMDaten.OMList)
                {
                    String[] sList = s.Split('|');
                    String tisch = sList[0].Trim();
                    // Fields 1 and 3 are integers in hundredths, shown with two decimals in the
                    // current culture, e.g. "1430" becomes "14.30" and "2550" becomes "25.50"; a
                    // non-numeric field throws into the catch below, which logs it while finally
                    // still closes the device.
                    String aktZeit = string.Format("{0:f}", double.Parse(sList[1]) / 100.0);
                    String name = sList[2].Trim();
                    String rechSum = string.Format("{0:f}", double.Parse(sList[3]) / 100.0);
                    OD.FrmOM.axOman.printoem(tisch+clsHelpFunc.ListTab(6)+aktZeit+clsHelpFunc.ListTab(10)+name+rechSum+
                                "|"+Convert.ToChar(13).ToString());
                }
                OD.FrmOM.axOman.ListfileClose();
                OD.FrmOM.axOman.ListfileShow("BLTI", 1, 0, 0);
                //--------Display and wait for Key Input"------------------------
                OD.FrmOM.axOman.getstring(255, 255, 0);
            }
            catch (Exception e)
            {
                WriteLog.OnLogFileEvent(new object(), new LogFileArgs(e, "CreateMask", e.Message,"clsBelegteTische"));
            }
            finally
            {
                if(err) OD.FrmOM.axOman.closedevice(OD.Serial);
            }
        }
                
        public void KasseAnforderungMBOX(GalvoniaDevice OD)
        {
            GalvoniaFilePCOM.WriteGalvoniaFile(OD.OMDaten.MSGBoxDaten, OD.WS);
        }
        
        public void KasseAnforderungDBOX(GalvoniaDevice OD)
        {
            GalvoniaFilePCOM.WriteGalvoniaFile(@"OK" , OD.WS);
        }

        public void KasseSetMBOX(GalvoniaDevice OD)
        {
            // Unlike the login states, exceptions from ShowMessageBox are not caught here and
            // reach the caller.
            clsHelpFunc.ShowMessageBox(OD);
        }
        
        public void TouchButtonPressed(GalvoniaDevice OD)
        {
            WriteLog.WriteLogFile("TouchbuttonPressed: " + OD.WS + " BelegteTische");
            // Any touch button in this state is answered with "C".
            GalvoniaFilePCOM.WriteGalvoniaFile(@"C", OD.WS);
        }
        
        public void NumpadClosed(GalvoniaDevice OD)
        {
            WriteLog.WriteLogFile("NumpadClosed:" + OD.WS + " BelegteTische");
            throw new Exception("The method or operation is not implemented.");
        }
        
        public IGalvoniaState ReturnState()
        {
            WriteLog.WriteLogFile("ReturnState: BelegteTische");
            throw new Exception("The method or operation is not implemented.");
        }
        
        public void HandleDaten(GalvoniaDevice OD)
        {
            // BonierMenge is cleared before every selection, including cancel and failed parses.
            OD.OMDaten.BonierMenge = string.Empty;
            try
            {
                if (OD.OMDaten.KeyCode == 99)
                {
                    GalvoniaFilePCOM.WriteGalvoniaFile(@"C", OD.WS);
                }
                else
                {
                    String[] sRaumBez = OD.OMDaten.OMList[OD.OMDaten.ListIndex].Split('|');
                    // The second field is parsed as the table number and sent padded to 16 digits,
                    // e.g. 7 becomes "0000000000000007"; an index outside OMList or an unparsable
                    // field ends in the catch, which logs the error and sends nothing.
                    long lTischnummer = long.Parse(sRaumBez[1]);
                    OD.OMDaten.Tischnummer = lTischnummer;
                    GalvoniaFilePCOM.WriteGalvoniaFile(string.Format("{0:D16}", lTischnummer), OD.WS);
                }
            }
            catch (Exception e)
            {
                WriteLog.OnLogFileEvent(new object(), new LogFileArgs(e, "HandleDaten", e.Message,"clsBelegteTische"));
            }
        }
        
        public void TouchMenuCard(GalvoniaDevice OD)
        {
            WriteLog.WriteLogFile("TouchMenuCard:" + OD.WS + " BelegteTische");
            throw new Exception("The method or operation is not implemented.");
        }
        #endregion
    }
}
