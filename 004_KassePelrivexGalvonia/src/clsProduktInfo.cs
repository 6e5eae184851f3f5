/*
 * Shows a screen titled PRODUKTINFO on the device and reports the operator's acknowledgement back.
 * CreateMask opens the device and prints the title. It lays out each valid record from
 * OD.OMDaten.OMList as a header row (number, name, price) followed by six text rows, then draws an
 * OK touch button with code 23 and starts input before closing the device. When that button is
 * pressed, TouchButtonPressed clears CreateMaskOK and writes "OK" through GalvoniaFilePCOM for the
 * workstation in OD.WS. PowerOn delegates device setup to clsHelpFunc.InitOM, and most of the
 * remaining interface members are empty.
 */
using System;

namespace KassePelrivexGalvonia
{
    public class clsProduktInfo : IGalvoniaState
    {

        /// <summary>
        /// Kept from the constructor but not read in this class; every method works on the
        /// GalvoniaDevice passed to it.
        /// </summary>
        private GalvoniaDevice _OD;

        public clsProduktInfo(GalvoniaDevice OD)
        {
            _OD = OD;
        }

        #region IGalvoniaState Members

        public void PowerOn(GalvoniaDevice OD)
        {
            clsHelpFunc.InitOM(OD);
         
        }

        public void PowerOff(GalvoniaDevice OD)
        {
        }

        /// <summary>
        /// Each record is '|'-separated with at least nine fields: number, name, price in
        /// hundredths, then six text lines. A record with fewer fields or a non-numeric number or
        /// price is skipped, so the OK button is still drawn.
        /// </summary>
        public void CreateMask(GalvoniaDevice OD)
        {
            int FontNormal = 32;
            int FontFett = 128;
            int FontUnterstrichen = 64;
            int FontDoppelt = 8;
            int FontInvers = 1;

            int yOffsFontGross = 0;
            int yOffsFontFett = 0;
            int yOffsFontDoppelt = 1;
            int yOffsFontUnterstrichen = 0;

            int xOffsFontGross = 0;
            int xOffsFontFett = 0;
            int xOffsFontUnterstrichen = 128;

            try
            {
                // Every device call sits between opendevice and the closedevice in finally, so the
                // device is closed even when drawing throws.
                OD.FrmOM.axOman.opendevice(OD.Serial, 16);
                OD.FrmOM.axOman.flushkeyboard();
                OD.FrmOM.axOman.CLS();
                OD.FrmOM.axOman.SysMode(4);
                OD.FrmOM.axOman.DefWindow(2, 0, 0, 160, 160);
                OD.FrmOM.axOman.runmacro(104);
                OD.FrmOM.axOman.Locate(5, 0);
                OD.FrmOM.axOman.printoem("PRODUKTINFO");

                // Row counter for the layout. Each record takes twelve rows: 3 before the header,
                // 3 after it, and one per text line. With yZeile starting at 1, the first header
                // lands on row 4, its text on rows 7 to 12, and the next header on row 16.
                int yZeile = 1;
                int xoffs = 1;
                OD.FrmOM.axOman.TouchReset();
                OD.FrmOM.axOman.selectfont(0);

                bool isFirstLine = false;

                foreach (string Daten in OD.OMDaten.OMList)
                {
                    string[] strListe = Daten.Split('|');
                    int nrPruef;
                    double preisPruef;
                    // This check makes the int.Parse and double.Parse calls further down succeed
                    // for every record that reaches them.
                    if (strListe.Length < 9 || !int.TryParse(strListe[0].Trim(), out nrPruef) || !double.TryParse(strListe[2], out preisPruef))
                    {
                        continue;
                    }

                    yZeile = yZeile + 3;
                    // With the constants above this passes 2 (1 + 0 + 0 + 1), 128 (0 + 0 + 0 +
                    // 128) and 0, and the call is repeated before each record's header row.
                    OD.FrmOM.axOman.FontProp(FontInvers + yOffsFontGross + yOffsFontFett + yOffsFontDoppelt, yOffsFontUnterstrichen + xOffsFontGross + xOffsFontFett + xOffsFontUnterstrichen, 0);
                    OD.FrmOM.axOman.Locate(1, yZeile);
                    OD.FrmOM.axOman.selectfont(0);
                    // Round-tripping through int drops leading zeros and surrounding spaces, so a
                    // number field of "007" is printed as 7.
                    OD.FrmOM.axOman.omprint(int.Parse(strListe[0].Trim()).ToString());
                    OD.FrmOM.axOman.Locate(5, yZeile);
                    OD.FrmOM.axOman.printoem(strListe[1].Trim());
                    // The price arrives in hundredths: a field of 1250 becomes 12.5 and prints as
                    // 12.50, with the current culture's decimal separator.
                    double d = (double)double.Parse(strListe[2]) / 100;
                    OD.FrmOM.axOman.Locate(22, yZeile);
                    OD.FrmOM.axOman.printoem(string.Format("{0:F2}", d));
                    yZeile = yZeile + 3;

                    OD.FrmOM.axOman.Locate(xoffs, yZeile);
                    OD.FrmOM.axOman.printoem(strListe[3].Trim());
                    yZeile = yZeile + 1;

                    OD.FrmOM.axOman.Locate(xoffs, yZeile);
                    OD.FrmOM.axOman.printoem(strListe[4].Trim());
                    yZeile = yZeile + 1;

                    OD.FrmOM.axOman.Locate(xoffs, yZeile);
                    OD.FrmOM.axOman.printoem(strListe[5].Trim());
                    yZeile = yZeile + 1;

                    OD.FrmOM.axOman.Locate(xoffs, yZeile);
                    OD.FrmOM.axOman.printoem(strListe[6].Trim());
                    yZeile = yZeile + 1;

                    OD.FrmOM.axOman.Locate(xoffs, yZeile);
                    OD.FrmOM.axOman.printoem(strListe[7].Trim());
                    yZeile = yZeile + 1;

                    OD.FrmOM.axOman.Locate(xoffs, yZeile);
                    OD.FrmOM.axOman.printoem(strListe[8].Trim());
                    yZeile = yZeile + 1;


                }

                // Five blank rows separate the last record from the OK button.
                yZeile = yZeile + 1;
                yZeile = yZeile + 1;
                yZeile = yZeile + 1;
                yZeile = yZeile + 1;
                yZeile = yZeile + 1;
                xoffs = 20;
                OD.FrmOM.axOman.Locate(10, yZeile);
                // Button code 23 is the key code TouchButtonPressed reacts to; FontUnterstrichen
                // sets its style.
                OD.FrmOM.axOman.TouchButton(3, 23, FontUnterstrichen, 0, "", "OK");
                OD.FrmOM.axOman.TouchEnable();
                OD.FrmOM.axOman.getstring(255, 255, 0);
            }
            catch (Exception ex)
            {
            }
            finally
            {
                OD.FrmOM.axOman.closedevice(OD.Serial);
            }
        }



        public void KasseAnforderungMBOX(GalvoniaDevice OD)
        {
        }

        public void KasseAnforderungDBOX(GalvoniaDevice OD)
        {
        }

        public void KasseSetMBOX(GalvoniaDevice OD)
        {
        }

        public void TouchButtonPressed(GalvoniaDevice OD)
        {
            // Only code 23 is acted on; any other key code is ignored.
            if (OD.OMDaten.KeyCode == 23)
            {
                OD.OMDaten.CreateMaskOK = false;
                GalvoniaFilePCOM.WriteGalvoniaFile("OK", OD.WS);
            }

           
        }

        public void NumpadClosed(GalvoniaDevice OD)
        {
        }

        public void HandleDaten(GalvoniaDevice OD)
        {
        }
        public void TouchMenuCard(GalvoniaDevice OD)
        {
        }

        #endregion

        public IGalvoniaState ReturnState()
        {
            // No follow-up state is provided; callers get null.
            return null;
        }
    }
}
