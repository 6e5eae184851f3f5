/*
 * Arms the chip readers and reports the chip number that was read. CreateMask shows a waiting text
 * and sends an escape sequence to each reader enabled in OMDaten. The result arrives through
 * TouchMenuCard, where Daten names the reader and Daten2 carries the number. That number is padded
 * to ten characters and written with GalvoniaFilePCOM, or "CCHIP" is written when Daten2 is empty.
 * Touch, numpad and data events are ignored.
 */
using System;
using System.Windows.Forms;
using System.Text;


namespace KassePelrivexGalvonia
{
   public class clsDboxReadChip : IGalvoniaState 
   {
      private GalvoniaDevice _OD; 
      public clsDboxReadChip(GalvoniaDevice OD)
      {
         _OD = OD;
      }
      public void PowerOn(GalvoniaDevice OD)
      {
         clsHelpFunc.InitOM(OD);
      }
      public void  PowerOff(GalvoniaDevice OD)
      {
         WriteLog.WriteLogFile("POWER OFF", OD.GetState());
      }

      public void  CreateMask(GalvoniaDevice OD)
      {
         try
         {
            // Both flags are checked on their own, so with both true the readers are enabled one
            // after the other, each helper opening and closing the device itself.
            if (OD.OMDaten.IsoCardReader) EnableIsoReader(OD);
            if (OD.OMDaten.LegicCardReader) EnableLegicReader(OD);
         }
         catch (Exception ex)
         {
            WriteLog.OnLogFileEvent(new object(), new LogFileArgs(ex, "CreateMask", ex.Message, "clsDboxHKS"));
         }
         finally
         {
            // The helpers have already closed the device, so this closes it once more after they
            // return.
            OD.FrmOM.axOman.closedevice(OD.Serial);
         }
      }
      private void EnableLegicReader(GalvoniaDevice OD)
      {
         Byte escape = 0x1B;
         Byte command = 0xB6;
         Byte param1 = 0x01;
         Byte param2 = 0x01;
         Byte param3 = 0x80;


         // The empty catch swallows any error in this helper without logging, so CreateMask's own
         // catch never sees it.
         try
         {
            OD.FrmOM.axOman.opendevice(OD.Serial, 16);
            OD.FrmOM.axOman.CLS();
            OD.FrmOM.axOman.Locate(3, 4);
            OD.FrmOM.axOman.printoem("Chip wird gelesen");
            OD.FrmOM.axOman.Locate(3, 6);
            OD.FrmOM.axOman.TouchButton(
               3,      // SmallSize nicht zentirert
               9,      // 3d button
               64,      // size = dialog breite
               0,      // not checkbox
               "",     // no id
               OD.FrmOM.axOman.convertoem("Abbruch")   // multi linie button
               );
            // The five bytes are turned into a string with the system's default encoding and sent
            // only after the Abbruch button is drawn.
            OD.FrmOM.axOman.SendSequence(System.Text.Encoding.Default.GetString(new Byte[] { escape, command, param1, param2, param3 }));
         }
         catch { }
         finally
         {
            OD.FrmOM.axOman.closedevice(OD.Serial);
         }
      }
      private void EnableIsoReader(GalvoniaDevice OD)
      {
         Byte escape = 0x1B;
         Byte command = 0xB7;
         Byte param1 = 0x01;
         Byte param2 = 0x8A;

         try
         {
            OD.FrmOM.axOman.opendevice(OD.Serial, 16);
            OD.FrmOM.axOman.CLS();
            OD.FrmOM.axOman.Locate(3, 4);
            OD.FrmOM.axOman.printoem("Chip wird gelesen");
            // No button is drawn for ISO, and param1 appears twice, so this sequence also has five
            // bytes.
            OD.FrmOM.axOman.SendSequence(System.Text.Encoding.Default.GetString(new Byte[] { escape, command, param1, param1, param2 }));
         }
         catch { }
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
      }
      public void HandleDaten(GalvoniaDevice OD)
      {
      }
      public IGalvoniaState ReturnState()
      {
         return this; ;
      }
      public void TouchMenuCard(GalvoniaDevice OD)
      {
         // Only "LEGIC" and "ISO" are handled; any other Daten value leaves the display and the
         // output untouched.
         if (OD.OMDaten.Daten == "LEGIC")
         {
            if (!string.IsNullOrEmpty(OD.OMDaten.Daten2))
            {
               // Parsing a LEGIC number drops leading zeros before padding; data that does not
               // parse is passed through as received.
               int sn;
               string Chip_Snr = Int32.TryParse(OD.OMDaten.Daten2, out sn) ? string.Format("{0:D}", sn) : OD.OMDaten.Daten2;
               // PadRight only widens: "123" is written as "123" plus seven spaces, and a value
               // longer than ten characters is written whole.
               GalvoniaFilePCOM.WriteGalvoniaFile(Chip_Snr.PadRight(10), OD.WS);
            }
            else
            {
               // With no chip number the touch state is reset and the screen cleared, and "CCHIP"
               // is written in place of a number.
               OD.FrmOM.axOman.opendevice(OD.Serial, 16);
               OD.FrmOM.axOman.TouchReset();
               OD.FrmOM.axOman.CLS();
               OD.FrmOM.axOman.closedevice(OD.Serial );
               GalvoniaFilePCOM.WriteGalvoniaFile("CCHIP", OD.WS);
            }
         }
         if (OD.OMDaten.Daten == "ISO")
         {
            if (!string.IsNullOrEmpty(OD.OMDaten.Daten2))
            {
               // Unlike LEGIC, the ISO number is not parsed, so leading zeros and any non-digit
               // characters are kept as received.
               string Chip_Snr = OD.OMDaten.Daten2;
               GalvoniaFilePCOM.WriteGalvoniaFile(Chip_Snr.PadRight(10), OD.WS);
            }
            else
            {
               OD.FrmOM.axOman.opendevice(OD.Serial, 16);
               OD.FrmOM.axOman.TouchReset();
               OD.FrmOM.axOman.CLS();
               OD.FrmOM.axOman.closedevice(OD.Serial);
               GalvoniaFilePCOM.WriteGalvoniaFile("CCHIP", OD.WS);
            }
         }
      }
   }
}
