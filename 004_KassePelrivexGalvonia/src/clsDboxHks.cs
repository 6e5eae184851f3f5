/*
 * Shows the lines of OMList as plain text with ABBRUCH and WEITER touch buttons beneath them, then
 * answers the button press. CreateMask lays out the whole screen. TouchButtonPressed turns KeyCode
 * 2 into "C" and KeyCode 3 into "OK" through GalvoniaFilePCOM. The other events are only logged.
 */
using System;
using System.Windows.Forms;

namespace KassePelrivexGalvonia
{
   public class clsDboxHks : IGalvoniaState
   {
      private GalvoniaDevice _OD;
      public clsDboxHks(GalvoniaDevice OD)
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
         // The flags are summed at each call, so FontProp gets 2 and style 4 for every line.
         int fontFlag1 = 1;
         int fontFlag2 = 0;
         int fontFlag3 = 0;
         int fontFlag4 = 1;
         int styleFlag1 = 0;
         int styleFlag2 = 4;
         int styleFlag3 = 0;

         try
         {
            OD.FrmOM.axOman.opendevice(OD.Serial, 16);
            OD.FrmOM.axOman.SysMode(4);
            OD.FrmOM.axOman.DefWindow(0, 0, 0, 160, 160);
            OD.FrmOM.axOman.CLS();
            OD.FrmOM.axOman.flushkeyboard();
            OD.FrmOM.axOman.TouchReset();

            int item = 0;
            int nextLine = 1;
            int showItem = 0;
            foreach (string ItemZeile in OD.OMDaten.OMList)
            {
               OD.FrmOM.axOman.FontProp(fontFlag1 + fontFlag2 + fontFlag3 + fontFlag4, styleFlag1 + styleFlag2 + styleFlag3, 0);
               OD.FrmOM.axOman.Locate(nextLine, item);
               OD.FrmOM.axOman.printoem(ItemZeile);
               // Lines take the second Locate argument 0, 1, 2 and so on; after the loop it is
               // raised once more to leave one empty position, so three lines use 0 to 2 and the
               // buttons go to 4.
               showItem = item;
               item = showItem + 1;
            }

            showItem = item;
            item = showItem + 1;
            OD.FrmOM.axOman.Locate(nextLine, item);
            OD.FrmOM.axOman.TouchButton(3, 2, 64, 0, "", OD.FrmOM.axOman.convertoem("ABBRUCH"));

            // WEITER keeps the same second Locate argument as ABBRUCH and changes only the first,
            // from 1 to 15.
            nextLine = 15;
            OD.FrmOM.axOman.Locate(nextLine, item);
            OD.FrmOM.axOman.TouchButton(3, 3, 64, 0, "", OD.FrmOM.axOman.convertoem("WEITER"));

            OD.FrmOM.axOman.TouchEnable();
            OD.FrmOM.axOman.getstring(255, 255, 0);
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
         // Any KeyCode other than 2 or 3 writes nothing.
         if (OD.OMDaten.KeyCode == 2)
         {
            GalvoniaFilePCOM.WriteGalvoniaFile("C", OD.WS);
         }
         if (OD.OMDaten.KeyCode == 3)
         {
            GalvoniaFilePCOM.WriteGalvoniaFile("OK", OD.WS);
         }
      }
      public void NumpadClosed(GalvoniaDevice OD)
      {
         WriteLog.WriteLogFile("NumpadClosed:" + OD.WS + " Dbox2Buttons");
      }
      public void HandleDaten(GalvoniaDevice OD)
      {
         WriteLog.WriteLogFile("HandleDaten:" + OD.WS + " Dbox2Buttons");
      }
      public IGalvoniaState ReturnState()
      {
         // Returns this instance instead of creating another state object.
         return this; ;
      }
      public void TouchMenuCard(GalvoniaDevice OD)
      {
         WriteLog.WriteLogFile("TouchMenuCard:" + OD.WS + " Dbox2Buttons");
      }
   }
}
