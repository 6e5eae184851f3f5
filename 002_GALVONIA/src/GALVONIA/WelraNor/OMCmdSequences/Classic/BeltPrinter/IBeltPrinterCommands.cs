/*
 * Declares the belt printer command set that the MAX and LEO 2 command sets expose as BeltPrinter;
 * the classic command builder fills it with a BeltPrinterCommandBuilder. The using aliases map the
 * mode, size, font and rotation parameters onto the Bluetooth printer's enums, so both paths take
 * the same values.
 */
using System.Text;
using GALVONIA.WelraNor.Utils;
using PaperMode = GALVONIA.WelraNor.Hermes.Bluetooth.PrintMode;
using TextSize = GALVONIA.WelraNor.Hermes.Bluetooth.BeltPrinterFontSize;
using Font = GALVONIA.WelraNor.Hermes.Bluetooth.BeltPrinterFontType;
using Rotation = GALVONIA.WelraNor.Hermes.Bluetooth.BeltPrinterFontRotation;

namespace GALVONIA.WelraNor.OMCmdSequences.Classic.BeltPrinter
{
    /// <summary>
    /// Commands for the pocket belt printer of a classic terminal. The mode and font codes are
    /// the same printer's as over Bluetooth (Hermes.Bluetooth).
    /// </summary>
    internal interface IBeltPrinterCommands
    {
        ICommand Open();
        ICommand ClearBuffer();
        ICommand MarkerFeed(int feedAfterMarker);
        ICommand PaperFeed(int increments);
        ICommand PrintModeSetup(PaperMode paperMode, int feedDistanceFromMarker);
        /// <summary>
        /// Text-printing methods take the encoding from the caller, as PrintText does for the
        /// screen.
        /// </summary>
        ICommand PrintOutJob(string infoText, string buttonText, Encoding encoding);
        ICommand PrintStoredImage(int leftBorder, int imageNr);
        ICommand PrintText(string text, Encoding encoding);
        ICommand ReadBuffer(bool staticFile, string fileName);
        ICommand SelectFont(int leftBorder, TextSize textWith, TextSize textHeight, Font fontType, Rotation rotation, int spacingDonts);
        /// <summary>
        /// Because the parameter is params, callers may pass any number of tab positions, including
        /// none.
        /// </summary>
        ICommand SetTabs(params int[] tabPositions);
        ICommand WriteBuffer(bool staticFile, string fileName);
    }
}
