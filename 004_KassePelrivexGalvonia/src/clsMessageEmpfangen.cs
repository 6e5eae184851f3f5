/*
 * Shows a text mask on the device and returns the button choice through GalvoniaFilePCOM.
 * CreateMask picks the mask by OMDaten.Daten. The value "GS" gives an INFO mask built from the '|'
 * pieces of Daten2 with one OK button; any other value gives a mask of the OMList lines with
 * Cancel and Gelesen buttons. The choice is kept in isGutschein so that TouchButtonPressed knows
 * which mask a key code came from, since key 23 means OK on one mask and Gelesen on the other.
 */
using System;

namespace KassePelrivexGalvonia
{
    public class clsMessageEmpfangen : IGalvoniaState
    {
        private GalvoniaDevice _OD;
        /// <summary>
        /// True while the INFO mask from the "GS" branch is on screen. CreateMask sets it, and
        /// handling its OK clears it.
        /// </summary>
        private bool isGutschein = false;

        public clsMessageEmpfangen(GalvoniaDevice OD)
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
                // Reset first so that a message mask never inherits the flag from an earlier INFO
                // mask.
                isGutschein = false;
                if (OD.OMDaten.Daten == "GS")
                {
                    isGutschein = true;
                    OD.FrmOM.axOman.opendevice(OD.Serial, 16);
                    OD.FrmOM.axOman.flushkeyboard();
                    OD.FrmOM.axOman.clrscr();
                    OD.FrmOM.axOman.SysMode(4);
                    OD.FrmOM.axOman.DefWindow(2, 0, 0, 160, 160);
                    OD.FrmOM.axOman.Locate(5, 0);
                    OD.FrmOM.axOman.printoem("INFO");
                    int num = 3;
                    int x = 2;
                    OD.FrmOM.axOman.TouchReset();
                    OD.FrmOM.axOman.selectfont(0);
                    // Each '|' piece goes on its own row from row 3 at column 2, so "A|B|C" fills
                    // rows 3, 4 and 5.
                    string[] array = OD.OMDaten.Daten2.Split('|');
                    foreach (string text in array)
                    {
                        OD.FrmOM.axOman.Locate(x, num);
                        OD.FrmOM.axOman.selectfont(0);
                        OD.FrmOM.axOman.printoem(text);
                        int num2 = num;
                        num = checked(num2 + 1);
                    }
                    // The button calls go through _OD, the device given to the constructor, while
                    // the rest of the mask uses the OD parameter. They draw on the same screen
                    // only when both are the same device.
                    _OD.FrmOM.axOman.Locate(3, 8);
                    _OD.FrmOM.axOman.TouchButton(3, 23, 8, 0, "", "OK");
                    OD.FrmOM.axOman.TouchEnable();
                    OD.FrmOM.axOman.getstring(255, 255, 0);
                    // Daten is cleared after the INFO mask, so the next CreateMask shows the
                    // message mask unless "GS" is set again.
                    OD.OMDaten.Daten = string.Empty;
                }
                else
                {
                    OD.FrmOM.axOman.opendevice(OD.Serial, 16);
                    OD.FrmOM.axOman.flushkeyboard();
                    OD.FrmOM.axOman.clrscr();
                    OD.FrmOM.axOman.SysMode(4);
                    OD.FrmOM.axOman.DefWindow(2, 0, 0, 160, 160);
                    OD.FrmOM.axOman.Locate(5, 0);
                    OD.FrmOM.axOman.printoem("NACHRICHT EMPFANGEN");
                    int num3 = 3;
                    int x2 = 2;
                    OD.FrmOM.axOman.TouchReset();
                    OD.FrmOM.axOman.selectfont(0);
                    // Each OMList line gets its own row, starting at row 3, in list order.
                    foreach (string text2 in OD.OMDaten.OMList)
                    {
                        OD.FrmOM.axOman.Locate(x2, num3);
                        OD.FrmOM.axOman.selectfont(0);
                        OD.FrmOM.axOman.printoem(text2);
                        int num2 = num3;
                        num3 = checked(num2 + 1);
                    }
                    _OD.FrmOM.axOman.Locate(3, 8);
                    _OD.FrmOM.axOman.TouchButton(3, 22, 8, 0, "", "Cancel");
                    _OD.FrmOM.axOman.TouchButton(3, 23, 8, 0, "", "Gelesen");
                    OD.FrmOM.axOman.TouchEnable();
                    OD.FrmOM.axOman.getstring(255, 255, 0);
                }
            }
            catch (Exception ex)
            {
                WriteLog.OnLogFileEvent(_OD, new LogFileArgs(ex, "CreateMask", ex.Message, "clsMessageEmpfangen"));
            }
            finally
            {
                // The finally closes the device whichever branch ran, and also when a call threw.
                OD.FrmOM.axOman.closedevice(OD.Serial);
            }
        }

        public void KasseAnforderungMBOX(GalvoniaDevice OD)
        {
            GalvoniaFilePCOM.WriteGalvoniaFile(OD.OMDaten.MSGBoxDaten, OD.WS);
        }

        public void KasseAnforderungDBOX(GalvoniaDevice OD)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public void KasseSetMBOX(GalvoniaDevice OD)
        {
            clsHelpFunc.ShowMessageBox(OD);
        }

        public void TouchButtonPressed(GalvoniaDevice OD)
        {
            try
            {
                // In INFO mode only key 23 is answered, with "OK", and the flag is then cleared;
                // other keys write nothing.
                if (isGutschein)
                {
                    if (OD.OMDaten.KeyCode == 23)
                    {
                        GalvoniaFilePCOM.WriteGalvoniaFile("OK", OD.WS);
                        isGutschein = false;
                    }
                }
                else
                {
                    // In message mode, key 22 answers "C" and key 23 answers "GELESEN". The device
                    // is then opened and macro 72 runs for any key, including keys that wrote
                    // nothing.
                    if (OD.OMDaten.KeyCode == 22)
                    {
                        GalvoniaFilePCOM.WriteGalvoniaFile("C", OD.WS);
                    }
                    if (OD.OMDaten.KeyCode == 23)
                    {
                        GalvoniaFilePCOM.WriteGalvoniaFile("GELESEN", OD.WS);
                    }
                    OD.FrmOM.axOman.opendevice(OD.Serial, 16);
                    OD.FrmOM.axOman.runmacro(72);
                }
            }
            catch (Exception ex)
            {
                WriteLog.OnLogFileEvent(_OD, new LogFileArgs(ex, "TouchButtonPressed", ex.Message, "clsMessageEmpfangen"));
            }
            finally
            {
                OD.FrmOM.axOman.closedevice(OD.Serial);
            }
        }

        public void NumpadClosed(GalvoniaDevice OD)
        {
            WriteLog.WriteLogFile("NumpadClosed:" + OD.WS + " MessageEmpfangen");
            throw new Exception("The method or operation is not implemented.");
        }

        public void HandleDaten(GalvoniaDevice OD)
        {
            WriteLog.WriteLogFile("HandleDaten:" + OD.WS + " MessageEmpfangen");
            throw new Exception("The method or operation is not implemented.");
        }

        public IGalvoniaState ReturnState()
        {
            WriteLog.WriteLogFile("ReturnState: MessageEmpfangen");
            throw new Exception("The method or operation is not implemented.");
        }

        public void TouchMenuCard(GalvoniaDevice OD)
        {
            WriteLog.WriteLogFile("TouchMenuCard:" + OD.WS + " MessageEmpfangen");
            throw new Exception("The method or operation is not implemented.");
        }
    }
}
