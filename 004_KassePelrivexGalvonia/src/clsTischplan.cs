/*
 * The device routes terminal events and till requests here while the table entry screen is shown.
 * CreateMask opens the device, runs the keypad macros and closes it again. Key codes 21 to 24 and
 * the closed numpad each write one answer file for the till. Message box requests either echo
 * MSGBoxDaten or answer "OK", and the other events are only logged.
 */
using System;

namespace KassePelrivexGalvonia
{
    /// <summary>
    /// Table entry state: the keypad recorded by CreateTischplan (macros "3", "4", "i", "D") asks
    /// for the table number after "TISCH: ". The number goes to the till in hundredths as 16
    /// digits, as clsSplitten and clsDboxTinr send it; REKO, O-TI and FUNKT send their names, ESC
    /// or an empty entry sends "C".
    /// </summary>
    public class clsTischplan : IGalvoniaState
    {
        private GalvoniaDevice _OD;

        public clsTischplan(GalvoniaDevice OD)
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
                // closedevice sits in finally, so the device is closed even when opening or a
                // macro throws.
                OD.FrmOM.axOman.opendevice(OD.Serial, 16);
                OD.FrmOM.axOman.runmacro((int)Makros.Tischeingabe);
                // The chars are passed as their character codes, the same way Makros.Tischeingabe
                // carries '3'.
                OD.FrmOM.axOman.runmacro('4');
                OD.FrmOM.axOman.runmacro('i');
                OD.FrmOM.axOman.runmacro('D');
            }
            catch (Exception e)
            {
                WriteLog.OnLogFileEvent(new object(), new LogFileArgs(e, "CreateMask", e.Message, "clsTischplan"));
            }
            finally
            {
                OD.FrmOM.axOman.closedevice(OD.Serial);
            }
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
            GalvoniaFilePCOM.WriteGalvoniaFile("OK", OD.WS);
        }

        public void KasseSetMBOX(GalvoniaDevice OD)
        {
            clsHelpFunc.ShowMessageBox(OD);
        }

        public void TouchButtonPressed(GalvoniaDevice OD)
        {
            // Any other key code writes nothing, so the till gets no answer for it.
            switch (OD.OMDaten.KeyCode)
            {
                case 21: GalvoniaFilePCOM.WriteGalvoniaFile("REKO", OD.WS); break;
                case 22: GalvoniaFilePCOM.WriteGalvoniaFile("O-TI", OD.WS); break;
                case 23: GalvoniaFilePCOM.WriteGalvoniaFile("FUNKT", OD.WS); break;
                case 24: GalvoniaFilePCOM.WriteGalvoniaFile("C", OD.WS); break;
            }
        }

        public void NumpadClosed(GalvoniaDevice OD)
        {
            try
            {
                // A null Daten fails at Replace and ends in the catch, which also answers "C".
                if (OD.OMDaten.Daten != string.Empty)
                {
                    // The comma becomes a dot so the invariant parse accepts it. For example,
                    // "12,5" becomes 12.5, then 1250 after rounding to two places and times 100,
                    // and is sent as "0000000000001250".
                    string daten = OD.OMDaten.Daten.Replace(',', '.');
                    long tisch = (long)Math.Round(Math.Round(double.Parse(daten, System.Globalization.CultureInfo.InvariantCulture), 2) * 100);
                    OD.OMDaten.Tischnummer = tisch;
                    GalvoniaFilePCOM.WriteGalvoniaFile(string.Format("{0:D16}", tisch), OD.WS);
                }
                else GalvoniaFilePCOM.WriteGalvoniaFile("C", OD.WS);
            }
            catch (Exception e)
            {
                // Input that does not parse, such as letters, is logged and still answered with
                // "C", so the till is not left waiting.
                WriteLog.OnLogFileEvent(new object(), new LogFileArgs(e, "NumpadClosed", e.Message, "clsTischplan"));
                GalvoniaFilePCOM.WriteGalvoniaFile("C", OD.WS);
            }
        }

        public void HandleDaten(GalvoniaDevice OD)
        {
            WriteLog.WriteLogFile("HandleDaten:" + OD.WS + " Tischplan");
        }

        public void TouchMenuCard(GalvoniaDevice OD)
        {
            WriteLog.WriteLogFile("TouchMenuCard:" + OD.WS + " Tischplan");
        }
    }
}
