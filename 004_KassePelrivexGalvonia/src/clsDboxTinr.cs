/*
 * Display device state that asks for a number on the device and sends it to the register scaled to
 * hundredths. CreateMask opens a numeric prompt labelled Tischnummer. NumpadClosed takes
 * OD.OMDaten.Daten, normalises and scales it, and writes it as an OK reply, or writes a C reply
 * when the value is empty.
 */
using System;
using System.Windows.Forms;


namespace KassePelrivexGalvonia
{
    public class clsDboxTinr : IGalvoniaState
    {
        private GalvoniaDevice _OD;

        public clsDboxTinr(GalvoniaDevice OD)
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
            int type = 1;
            int ypos = 0;
            int offset = 0;
            int type2 = type;
            int index = 0;
            int keyindex = 4;
            int data = 0;

            try
            {
                // The device is opened and closed through OD, but the calls in between go through
                // the stored _OD, so both must refer to the same device.
                OD.FrmOM.axOman.opendevice(OD.Serial, 16);
                _OD.FrmOM.axOman.flushkeyboard();
                _OD.FrmOM.axOman.SysMode(4);
                _OD.FrmOM.axOman.KeylinkMode(0);
                _OD.FrmOM.axOman.GetNumber(16, "Tischnummer: ");

                _OD.FrmOM.axOman.getstring(255, 255, 0);

            }
            catch (Exception ex)
            {
                WriteLog.OnLogFileEvent(new object(), new LogFileArgs(ex, "CreateMask", ex.Message, "clsDboxHKS"));
            }
            finally
            {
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
        }

        public void NumpadClosed(GalvoniaDevice OD)
        {
            // Example with clsVariablen.schweiz set: "12,5" becomes "12.5", parses as 12.5, stays
            // 12.5 after rounding, and times 100 gives 1250. The reply data is then
            // "0000000000001250|".
            if (OD.OMDaten.Daten != string.Empty)
            {
                if(clsVariablen.schweiz)
                {
                    if(OD.OMDaten.Daten.Contains(","))
                    {
                        // double.Parse uses the current culture, so swapping commas for dots only
                        // yields a decimal value where that culture reads the dot as the
                        // separator.
                        char[] Ch = OD.OMDaten.Daten.ToCharArray();

                        OD.OMDaten.Daten = string.Empty;
                        // austauschen wegen schweiz.
                        for (int i = 0; i < Ch.Length; i++)
                        {
                            if (Ch[i] == ',')
                            {
                                Ch[i] = '.';
                            }
                            OD.OMDaten.Daten += Ch[i].ToString();
                        }
                    }
                }

                // There is no catch here. Text that double.Parse cannot read throws
                // FormatException, and amounts above about 21474836.47 overflow int after scaling
                // and throw OverflowException. Convert.ToInt32 rounds halves to even.
                int test = Convert.ToInt32(Math.Round(double.Parse(OD.OMDaten.Daten),2) * 100);

                string testtrans = string.Format("{0:D16}|", test);

                GalvoniaFilePCOM.WriteGalvoniaFile("OK", testtrans, OD.WS);

            }
            else
                GalvoniaFilePCOM.WriteGalvoniaFile("C", OD.WS);
        }

        public void HandleDaten(GalvoniaDevice OD)
        {
            WriteLog.WriteLogFile("HandleDaten:" + OD.WS + " Dbox2Buttons");
        }

        public IGalvoniaState ReturnState()
        {
            return this;
        }

        public void TouchMenuCard(GalvoniaDevice OD)
        {
            WriteLog.WriteLogFile("TouchMenuCard:" + OD.WS + " Dbox2Buttons");
        }
    }
}
