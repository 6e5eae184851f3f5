using System;
using System.Collections.Generic;
using System.Text;
using GALVONIA.WelraNor;
using GALVONIA.WelraNor.Utils;
using GALVONIA.Utils;
using NLog;
using PaperMode = GALVONIA.WelraNor.Hermes.Bluetooth.PrintMode;
using TextSize = GALVONIA.WelraNor.Hermes.Bluetooth.BeltPrinterFontSize;
using Font = GALVONIA.WelraNor.Hermes.Bluetooth.BeltPrinterFontType;
using Rotation = GALVONIA.WelraNor.Hermes.Bluetooth.BeltPrinterFontRotation;

namespace GALVONIA.WelraNor.OMCmdSequences.Classic.BeltPrinter
{
  /// <summary>
  /// Commands for the Pocket Belt Printer 
  /// </summary>
  internal class BeltPrinterCommandBuilder : IBeltPrinterCommands
  {
    CommandBuilder _baseCmdBuilder;
    Logger _logger = NLog.LogManager.GetLogger("GALVONIA.WelraNor.OMCmdSequences.Classic.BeltPrinter.BeltPrinterCommandBuilder");

    /// <summary>
    /// Commands for the Pocket Belt Printer (NLHUB20MFKIT)
    /// </summary>
    internal BeltPrinterCommandBuilder (CommandBuilder baseCmdBuilder)
    {
      _baseCmdBuilder = baseCmdBuilder;
    }

    protected void CommandCreated (ICommand cmd)
    {
      _baseCmdBuilder.CommandCreated (cmd);
    }


    protected ICommand SendSequence (byte[] data)
    {
      return _baseCmdBuilder.SendSequence (data);
    }

    /// <summary>
    /// BeltPrinter_Open
    /// Open the Belt Printer
    /// 
    /// In:
    /// -
    /// 
    /// Out:
    /// L0		L1	L2	L3	L4	L5
    /// 27 	174	0	2	0	0
    /// 
    /// #define	ESC     0x1b
    /// #define BELT_BIOS 0xae
    /// 
    /// </summary>
    public ICommand Open ()
    {
      /*
        Byte L0   L1 L2 L3 L4 L5
        Rev. 5   27  174 0  2  0 0
       */
      byte[] buffer = new byte[6];
      // Every command starts with ESC (27) followed by the BELT_BIOS selector byte.
      buffer[0] = 27;
      // Open uses selector 0xAE; all other commands here use 0xAF.
      buffer[1] = 0xAE;
      buffer[2] = 0;
      // Byte 3 is the length of the payload after the four header bytes, here 2.
      buffer[3] = 2;
      buffer[4] = 0;
      buffer[5] = 0;
      return SendSequence (buffer);
    }

    /// <summary>
    /// BeltPrinter_ClearBuffer
    /// The buffer is cleared (the contest of the last print out list is deleted).
    /// 
    /// In:
    /// -
    /// 
    /// Out:
    /// L0		L1	L2	L3	L4
    /// 27		175	1	0
    /// 
    /// #define ESC 0x1b
    /// #define BELT_BIOS 0xaf
    /// 
    /// </summary>
    public ICommand ClearBuffer ()
    {
      /*
        Byte L0   L1 L2 L3 L4
        Rev. 5   27  175 1  0
       */
      byte[] buffer = new byte[4];
      buffer[0] = 27;
      buffer[1] = 0xAF;
      buffer[2] = 1;
      buffer[3] = 0;
      return SendSequence (buffer);
    }

    /// <summary>
    /// BeltPrinter_MarkerFeed
    /// Feed after the marker. No real paper feed.
    /// 
    /// In:
    /// int feedAfterMarker
    /// 
    /// Out:
    /// L0		L1	L2	L3	L4	L5
    /// 27		175	34	2	i:0	i:1
    /// 
    /// #define ESC 0x1b
    /// #define BELT_BIOS 0xaf
    ///
    /// </summary>
    public ICommand MarkerFeed (int feedAfterMarker)
    {
      /*
        Byte L0   L1  L2 L3         L4             L5
        Rev.02  27  175 34 2          Int:0           int:1
       */
      byte[] buffer = new byte[6];
      buffer[0] = 27;
      buffer[1] = 0xAF;
      buffer[2] = 34;
      buffer[3] = 2;
      // Little-endian 16-bit value; bits above 16 are dropped, e.g. 300 gives 0x2C, 0x01.
      buffer[4] = (byte) (feedAfterMarker & 0xFF);
      buffer[5] = (byte) ((feedAfterMarker & 0xFF00) >> 8);
      return SendSequence (buffer);
    }

    /// <summary>
    /// BeltPrinter_PaperFeed
    /// Feed the paper before print.
    /// 
    /// In:
    /// int increments
    /// 
    /// Out:
    /// L0		L1	L2	L3	L4	L5
    /// 27		175	27	2	i:0	i:1
    /// 
    /// #define ESC 0x1b
    /// #define BELT_BIOS 0xaf
    ///
    /// </summary>
    public ICommand PaperFeed (int increments)
    {
      byte[] buffer = new byte[6];
      buffer[0] = 27;
      buffer[1] = 0xAF;
      buffer[2] = 27;
      buffer[3] = 2;
      // Same little-endian 16-bit encoding as MarkerFeed; 65536 and above wraps.
      buffer[4] = (byte) (increments & 0xFF);
      buffer[5] = (byte) ((increments & 0xFF00) >> 8);
      return SendSequence (buffer);
    }

    /// <summary>
    /// BeltPrinter_PrintModeSetup
    /// Selects the print mode of the belt printer.
    /// 
    /// #define ESC             0x1b
    /// #define BELT_BIOS       0xaf
    /// </summary>
    public ICommand PrintModeSetup (PaperMode paperMode,
                                    int feedDistanceFromMarker)
    {
      byte[] buffer = new byte[12];
      buffer[0] = 27;
      buffer[1] = 0xAF;
      buffer[2] = 9;
      // Declares eight payload bytes; only mode and distance are filled, the rest stay zero.
      buffer[3] = 8;
      buffer[4] = (byte) paperMode;
      buffer[5] = 0;
      // Only the low byte is sent, so distances above 255 wrap.
      buffer[6] = (byte) feedDistanceFromMarker;
      buffer[7] = 0;
      buffer[8] = 0;
      buffer[9] = 0;
      buffer[10] = 0;
      buffer[11] = 0;
      return SendSequence (buffer);
    }



    /// <summary>
    /// BeltPrinter_PrintOutJob
    /// Prints & feeds a packing list.
    /// 
    /// In:
    /// 	const char* infoText					--> zero terminated string
    /// 	const char* buttonText					--> zero terminated string
    /// 
    /// Out:
    /// L0		L1	L2	L3	L4...............	L...	Ln
    /// 27		175	2	n	on [n bytes]......	6 Bytes	00
    /// 
    /// #define ESC             0x1b
    /// #define BELT_BIOS       0xaf
    /// </summary>
    public ICommand PrintOutJob (string infoText, string buttonText, Encoding encoding)
    {
      // Two extra bytes hold the zero terminators after each text.
      int textLength = encoding.GetByteCount (infoText) + encoding.GetByteCount (buttonText) + 2;

      // The size is counted in encoded bytes, so the copy fits for any encoding.
      byte[] buffer = new byte[textLength + 4];
      buffer[0] = 27;
      buffer[1] = 0xAF;
      buffer[2] = 2;
      // Cast to byte, so a combined length above 255 wraps.
      buffer[3] = (byte) textLength;

      byte[] tmp;
      tmp = encoding.GetBytes (infoText);
      tmp.CopyTo (buffer, 4);
      int index = 4 + tmp.Length;
      // Zero terminator after the info text.
      buffer[index++] = 0;

      tmp = encoding.GetBytes (buttonText);
      tmp.CopyTo (buffer, index);
      // Zero terminator after the button text, in the last byte of the buffer.
      buffer[index + tmp.Length] = 0;
      
      return SendSequence (buffer);
    }

    /// <summary>
    /// BeltPrinter_PrintStoredImage
    /// Prints a stored image.
    /// 
    /// In:
    /// 	int leftBorder			--> space on the left border in mm/10
    /// 	int imageNr				--> number of the stored image
    /// 
    /// Out:
    /// L0		L1	L2	L3	L4...............	L...	Ln
    /// 27		175	25	6	0   int(36)         int     int
    /// 
    /// #define ESC             0x1b
    /// #define BELT_BIOS       0xaf
    /// </summary>
    public ICommand PrintStoredImage (int leftBorder, int imageNr)
    {
      byte[] buffer = new byte[10];

      buffer[0] = 27;
      buffer[1] = 0xAF;
      buffer[2] = 25;
      buffer[3] = 6;
      buffer[4] = 0;
      // Little-endian 16-bit border in tenths of a millimetre.
      buffer[5] = (byte) (leftBorder & 0xFF);      // leftborder = 36 = L0
      buffer[6] = (byte) ((leftBorder & 0xFF00)>> 8);
      buffer[7] = 0;
      buffer[8] = 0;
      // Only the low byte of the image number is sent.
      buffer[9] = (byte) imageNr;                // Picturnumber
      return SendSequence (buffer);
    }

    /// <summary>
    /// BeltPrinter_PrintText
    /// Prints a text; texts that are too long are rejected.
    /// 
    /// #define ESC             0x1b
    /// #define BELT_BIOS       0xaf
    /// </summary>
    public ICommand PrintText (string text, Encoding encoding)
    {
      // Sized by the encoded byte count, so the copy fits for any encoding.
      byte[] buffer = new byte[encoding.GetByteCount (text) + 4];

      /*
       * L0     L1              L2                 L3         L4..L...............Ln
       * Rev:0  27              175                 Int:n      n Byte
       */
      buffer[0] = 27;
      buffer[1] = 0xAF;
      buffer[2] = 0x03;
      // Length byte is written before the size check, which keeps it below 255.
      buffer[3] = (byte) (buffer.Length - 4);
      
      byte[] tmp;
      tmp = encoding.GetBytes (text);
      tmp.CopyTo (buffer, 4);

      // The check runs on the whole buffer including the 4 header bytes, so the text limit is 234
      // characters, not the 233 in the message.
      if (buffer.Length > (255 - 17))
      {
        string err = "The maximum text length is 233 character. Your text had a length of " + buffer.Length.ToString () + " character.";
        _logger.Error (err);
        throw new ArgumentOutOfRangeException ("Text length", err);
        
      }

      return SendSequence (buffer);
    }

    /// <summary>
    /// BeltPrinter_ReadBuffer
    /// Restores the contest of the combination buffer (48 byte).
    /// 
    ///   
    ///  In:
    /// 	BOOL static_file                --> TRUE means static file name
    /// 					--> FALSE means savelist list name
    /// 	const char * file_name          --> four character zero terminated string
    /// 
    /// Out:
    /// L0     L1              L2                 L3     L4     L5..Ln
    /// 27    175             129            Int:5  BOOL   n Byte
    /// 
    /// #define ESC             0x1b
    /// #define BELT_BIOS       0xaf
    /// </summary>
    public ICommand ReadBuffer (bool staticFile, string fileName)
    {
      byte[] buffer = new byte[9];

      buffer[0] = 27;
      buffer[1] = 0xAF;
      buffer[2] = 0x81;
      // A four-character name gives 5: the flag byte plus four name bytes.
      buffer[3] = (byte) (fileName.Length + 1);
      // The flag is inverted: a static file sends 0, a savelist name sends 1.
      buffer[4] = (byte) (staticFile ? 0 : 1);
      // Names shorter than four characters throw; longer ones are cut to the first four.
      byte[] tmp = Encoding.ASCII.GetBytes (fileName.Substring (0, 4));
      tmp.CopyTo (buffer, 5);
      return SendSequence (buffer);
    }

    /// <summary>
    /// BeltPrinter_SelectFont
    /// Activates/Selects the font.
    /// 
    /// #define ESC             0x1b
    /// #define BELT_BIOS       0xaf
    /// </summary>
    public ICommand SelectFont (int leftBorder, TextSize textWith, TextSize textHeight, Font fontType, Rotation rotation, int spacingDonts)
    {

      byte[] buffer = new byte[14];
      buffer[0] = 27;
      buffer[1] = 0xAF;
      buffer[2] = 5;
      buffer[3] = 10;
      // Little-endian 16-bit left border.
      buffer[4] = (byte)(leftBorder & 0xFF);      // leftborder = 36 = L0
      buffer[5] = (byte)((leftBorder & 0xFF00) >> 8);
      buffer[6] = 0;              // L2
      buffer[7] = 0;              // L3
      buffer[8] = (byte) textWith; // int:0
      buffer[9] = (byte) textHeight;// int:0
      buffer[10] = (byte) fontType; // int:0
      buffer[11] = (byte) rotation;
      // Spacing is sent as a single byte.
      buffer[12] = (byte) spacingDonts;
      buffer[13] = 0;  // zero termination for the Utility function.
      return SendSequence (buffer);

    }

    /// <summary>
    /// BeltPrinter_SetTabs
    /// Activates the tabulator.
    /// </summary>
    /// <param name="tabPositions">an array of tab positions in the unit .1 mm</param>
    public ICommand SetTabs (params int[] tabPositions)
    {
      // More than ten tabs are rejected before any buffer is built.
      if (tabPositions.Length > 10)
        throw new ArgumentOutOfRangeException ("you can only specify up to 10 tab positions for the belt printer");

      byte[] buffer = new byte[tabPositions.Length + 4];

      buffer[0] = 27;
      buffer[1] = 0xAF;
      buffer[2] = 0x83;
      buffer[3] = (byte) tabPositions.Length;
      for (int ii = 0; ii < tabPositions.Length; ii++)
        buffer[ii + 4] = (byte) tabPositions[ii];

      return SendSequence (buffer);
    }


    /// <summary>
    /// BeltPrinter_WriteBuffer
    /// Stores the item and the used batteries.
    /// 
    ///  In:
    /// 	BOOL static_file                --> TRUE means static file name
    ///										--> FALSE means savelist list name
    /// 	const char * file_name                  --> four character zero terminated string
    /// 
    /// Out:
    /// 	                                        none
    ///
    /// </summary>
    public ICommand WriteBuffer (bool staticFile, string fileName)
    {

      /*
       * L0     L1              L2                 L3     L4     L5..Ln
       * 27     175             130                Int:5  BOOL   n Byte
       */
      byte[] buffer = new byte[9];

      buffer[0] = 27;
      buffer[1] = 0xAF;
      buffer[2] = 0x82;
      // Matches ReadBuffer: length is the flag byte plus the name.
      buffer[3] = (byte) (fileName.Length + 1);
      // Same inverted flag as ReadBuffer.
      buffer[4] = (byte) (staticFile ? 0 : 1);
      // Exactly four ASCII bytes are copied; shorter names throw.
      byte[] tmp = Encoding.ASCII.GetBytes (fileName.Substring (0, 4));
      tmp.CopyTo (buffer, 5);
      return SendSequence (buffer);
    }
  }
}
