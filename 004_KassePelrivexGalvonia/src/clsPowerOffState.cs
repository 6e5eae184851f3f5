/*
 * State object in which PowerOff logs "POWER OFF" with OD.GetState() and KasseSetMBOX shows
 * OMDaten.Daten2 in a message box titled "Meldung". Most other handlers first write a log line
 * naming the call and PowerOffState, and the ones that receive a device also name OD.WS.
 */
using System;

namespace KassePelrivexGalvonia
{
    public class clsPowerOffState : IGalvoniaState
    {
        private GalvoniaDevice _OD;
        public clsPowerOffState(GalvoniaDevice OD)
        {
            _OD = OD;
        }

        public void PowerOn(GalvoniaDevice OD)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public void PowerOff(GalvoniaDevice OD)
        {
            // Only a log entry with the current device state is written here; no device call is
            // made.
            WriteLog.WriteLogFile("POWER OFF", OD.GetState());
        }

        public IGalvoniaState ReturnState()
        {
            WriteLog.WriteLogFile("ReturnState: PowerOffState");
            throw new Exception("The method or operation is not implemented.");
        }


        public void KasseAnforderungMBOX(GalvoniaDevice OD)
        {
            WriteLog.WriteLogFile("KasseAnforderungMBox:" + OD.WS + " PowerOffState");
            throw new Exception("The method or operation is not implemented.");
        }

        public void KasseAnforderungDBOX(GalvoniaDevice OD)
        {
            WriteLog.WriteLogFile("KasseAnforderungDbox:" + OD.WS + " PowerOffState");
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// The box is drawn with the display control's own MsgBox call rather than through
        /// clsHelpFunc.ShowMessageBox, which the other states shown use. The text comes from
        /// Daten2, not from MSGBoxDaten.
        /// </summary>
        public void KasseSetMBOX(GalvoniaDevice OD)
        {
            OD.FrmOM.axOman.MsgBox(3, "Meldung", OD.OMDaten.Daten2);
        }

        public void TouchButtonPressed(GalvoniaDevice OD)
        {
            WriteLog.WriteLogFile("TouchButtonPressed:" + OD.WS + " PowerOffState");
            throw new Exception("The method or operation is not implemented.");
        }

        public void NumpadClosed(GalvoniaDevice OD)
        {
            WriteLog.WriteLogFile("NumpadClosed:" + OD.WS + " PowerOffState");
            throw new Exception("The method or operation is not implemented.");
        }

        public void CreateMask(GalvoniaDevice OD)
        {
            WriteLog.WriteLogFile("CreateMask:" + OD.WS + " PowerOffState");
            throw new Exception("The method or operation is not implemented.");
        }

        public void HandleDaten(GalvoniaDevice OD)
        {
            WriteLog.WriteLogFile("HandleDaten:" + OD.WS + " PowerOffState");
            throw new Exception("The method or operation is not implemented.");
        }

        public void TouchMenuCard(GalvoniaDevice OD)
        {
            WriteLog.WriteLogFile("TouchMenuCard:" + OD.WS + " PowerOffState");
            throw new Exception("The method or operation is not implemented.");
        }
    }
}
