/*
 * State object for a powered-on device. PowerOn re-runs InitOM, PowerOff logs the event with the
 * device state, and ReturnState returns this same object. Message-box and dialog requests are
 * answered by writing to OD.WS.
 */
using System;

namespace KassePelrivexGalvonia
{
    public class clsPowerOnState : IGalvoniaState
    {
        private GalvoniaDevice _OD;

        public clsPowerOnState(GalvoniaDevice OD)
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

        public IGalvoniaState ReturnState()
        {
            return this;
        }

        public void KasseAnforderungMBOX(GalvoniaDevice OD)
        {
            // A message-box request is answered with whatever MSGBoxDaten holds, while a dialog
            // request below is always answered with "OK".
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
        /// Touch presses are ignored in this state, and nothing is written or drawn.
        /// </summary>
        public void TouchButtonPressed(GalvoniaDevice OD)
        {
        }

        public void NumpadClosed(GalvoniaDevice OD)
        {
            WriteLog.WriteLogFile("NumpadClosed:" + OD.WS + " PowerOnState");
            throw new Exception("The method or operation is not implemented.");
        }

        public void CreateMask(GalvoniaDevice OD)
        {
            WriteLog.WriteLogFile("CreateMask:" + OD.WS + " PowerOnState");
            throw new Exception("The method or operation is not implemented.");
        }

        public void HandleDaten(GalvoniaDevice OD)
        {
            WriteLog.WriteLogFile("HandleDaten:" + OD.WS + " PowerOnState");
            throw new Exception("The method or operation is not implemented.");
        }

        public void TouchMenuCard(GalvoniaDevice OD)
        {
            WriteLog.WriteLogFile("TouchMenuCard:" + OD.WS + " PowerOnState");
            throw new Exception("The method or operation is not implemented.");
        }
    }
}
