/*
 * Drives a display device state that shows a message window with two touch buttons and reports
 * which one was pressed. Each handler receives the GalvoniaDevice and works on its FrmOM.axOman
 * control and its OMDaten. Replies go out through GalvoniaFilePCOM.WriteGalvoniaFile for OD.WS.
 * CreateMask registers the buttons with touch codes 17 and 18, and TouchButtonPressed maps those
 * same codes back to BUTTON1 and BUTTON2.
 */
using System;
using System.Windows.Forms;
using System.Media;

using System.Net.NetworkInformation;


namespace KassePelrivexGalvonia
{
    public class clsDbox2Buttons : IGalvoniaState
    {
        private GalvoniaDevice _OD;


        public clsDbox2Buttons(GalvoniaDevice OD)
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

        /// <summary>
        /// Builds the screen in one device session: open, reset keyboard and touch input, define a
        /// 160 by 160 window titled Meldung, clear it, draw two labelled touch areas, enable touch
        /// and start input with getstring. The finally closes the device even when a step throws,
        /// and the catch only logs.
        /// </summary>
        public void CreateMask(GalvoniaDevice OD)
        {
            int SizeX = 0;
            int SizeY = 0;
            int Cur = 0;
            int Blink = 0;
            int InvChar = 0;
            int ProzInvChar = 0;
            int Kerning = 0;
            int PropKerning = 0;
            int AbstProzKerning = 0;
            int LineSpace = 0;
            int XPos = 0;
            int YPos = 0;
            int typewriter = 64;
            int column = 8;

            try
            {
                OD.FrmOM.axOman.opendevice(OD.Serial, 16);

                OD.FrmOM.axOman.SysMode(4);

                OD.FrmOM.axOman.flushkeyboard();

                OD.FrmOM.axOman.TouchReset();

                //Display anmelden
                OD.FrmOM.axOman.SysMode(4);

                // Window definieren
                OD.FrmOM.axOman.DefWindow(2, 0, 0, 160, 160);

                // Titel setzen
                OD.FrmOM.axOman.MsgWindow(0, (object)"Meldung");

                // Eingabe in die untere Zeile
                OD.FrmOM.axOman.getstringmode();

                // Displayinhalt löschen
                OD.FrmOM.axOman.CLS();

                // 1 Button erzeugen (links oben)
                YPos = 2;
                // Button 1 sits at column 0, row 2 and registers touch code 17. Its second
                // argument is column + typewriter = 8 + 64 = 72, and its label is OMList[0].
                // OMList needs at least two entries, or the indexing throws into the catch.
                XPos = 0;

                // start button druckpos
                OD.FrmOM.axOman.Locate(XPos, YPos);

                // Touch auf druckpos setzen
                OD.FrmOM.axOman.TouchStart(17, column + typewriter, 0, "");

                // schriftart druckpos wählen
                OD.FrmOM.axOman.selectfont(1);

                // zu druckender text + parameter mit übergeben
                OD.FrmOM.axOman.printoem(OD.OMDaten.OMList[0]);

                OD.FrmOM.axOman.TouchStop();


                // Button2 (unten links)
                YPos = 5;
                // Button 2 sits at row 5 with touch code 18 and label OMList[1].
                XPos = 0;

                // start button druckpos
                OD.FrmOM.axOman.Locate(XPos, YPos);

                // Touch auf druckpos setzen
                OD.FrmOM.axOman.TouchStart(18, column + typewriter, 0, "");

                // schriftart druckpos wählen
                OD.FrmOM.axOman.selectfont(1);

                // zu druckender text + parameter mit übergeben
                OD.FrmOM.axOman.printoem(OD.OMDaten.OMList[1]);

                OD.FrmOM.axOman.TouchStop();

                // Touch is enabled only after both TouchStart/TouchStop pairs have been defined,
                // and getstring(255, 255, 0) then starts input.
                OD.FrmOM.axOman.TouchEnable();
                OD.FrmOM.axOman.getstring(255, 255, 0);

            }
            catch (Exception ex)
            {
                WriteLog.OnLogFileEvent(new object(), new LogFileArgs(ex, "CreateMask", ex.Message, "clsDbox2Buttons"));
            }
            finally
            {
                OD.FrmOM.axOman.closedevice(OD.Serial);
            }
        }
        /// <summary>
        /// Passes OD.OMDaten.MSGBoxDaten to the register unchanged, whereas KasseAnforderungDBOX
        /// below answers with the fixed text OK.
        /// </summary>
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
        /// Codes 17 and 18 each write their own reply; any other key code writes nothing.
        /// </summary>
        public void TouchButtonPressed(GalvoniaDevice OD)
        {
            if (OD.OMDaten.KeyCode == 17)
            {
                // button1 drücken
                GalvoniaFilePCOM.WriteGalvoniaFile("BUTTON1", OD.WS);
            }
            if (OD.OMDaten.KeyCode == 18)
            {
                // button2 drücken
                GalvoniaFilePCOM.WriteGalvoniaFile("BUTTON2", OD.WS);
            }
        }


        public void NumpadClosed(GalvoniaDevice OD)
        {
            WriteLog.WriteLogFile("NumpadClosed:" + OD.WS + " Dbox2Buttons");
            throw new Exception("The method or operation is not implemented.");
        }

        public void HandleDaten(GalvoniaDevice OD)
        {
            WriteLog.WriteLogFile("HandleDaten:" + OD.WS + " Dbox2Buttons");
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// The state returns itself, so no transition happens from here.
        /// </summary>
        public IGalvoniaState ReturnState()
        {
            return this;
        }

        public void TouchMenuCard(GalvoniaDevice OD)
        {
            WriteLog.WriteLogFile("TouchMenuCard:" + OD.WS + " Dbox2Buttons");
            throw new Exception("The method or operation is not implemented.");
        }
    }
}
