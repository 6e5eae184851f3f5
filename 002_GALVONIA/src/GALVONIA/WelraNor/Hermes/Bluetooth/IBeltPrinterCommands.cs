/*
 * Methods named after the BeltPrinterCommand codes, plus RunMacro, make up the belt printer
 * command set. Their font, print mode and rotation arguments use the enums of this namespace.
 */
namespace GALVONIA.WelraNor.Hermes.Bluetooth
{
    /// <summary>
    /// Available beltprinter commands
    /// </summary>
    internal interface IBeltPrinterCommands
    {
        void MarkerFeed(byte distance);
        void PaperFeed(short distance);
        void PrintModeSetup(PrintMode mode, byte distance);
        void PrintOutJob();
        void PrintStoredImage(short xPos, short yPos, int imageNo);
        void PrintText(string text);
        void SelectFont(short xPos, short yPos, BeltPrinterFontSize width, BeltPrinterFontSize height, BeltPrinterFontType fontType, BeltPrinterFontRotation rotation, byte spacing);

        void SetTabs(byte[] tabs);
        void RunMacro(int id);
    }
}
