/*
 * Int-backed print mode codes that IBeltPrinterCommands.PrintModeSetup takes alongside a byte
 * distance.
 */
namespace GALVONIA.WelraNor.Hermes.Bluetooth
{
    internal enum PrintMode
    {
        NoPaperFeedPaperWithoutMarker = 0x00,
        PaperFeedAtPowerOnAndOpenClosePaperWithMarker = 0x02,
        PaperFeedAtOpenClosePaperWithMarker = 0x82
    }
}
