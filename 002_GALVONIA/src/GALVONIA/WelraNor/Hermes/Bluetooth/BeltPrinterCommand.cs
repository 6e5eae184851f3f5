/*
 * Defines byte-backed codes for belt printer work: the command identifiers, plus the size, type
 * and rotation arguments that IBeltPrinterCommands.SelectFont takes. Because each enum is
 * byte-based, every value casts to a single byte.
 */
namespace GALVONIA.WelraNor.Hermes.Bluetooth
{
    internal enum BeltPrinterCommand : byte
    {
        ClearBuffer = 0x01,
        PrintOutJob = 0x02,

        PrintText = 0x03,
        SelectFont = 0x05,

        PrintModeSetup = 0x09,

        MarkerFeed = 0x16,
        PrintStoredImage = 0x19,
        PaperFeed = 0x1B,
        SetTabs = 0x83
    }

    internal enum BeltPrinterFontSize : byte
    {
        /// <summary>
        /// Codes run from 0x01 to 0x08 in half-character steps, so code n means n/2 characters; for
        /// example, 0x03 is one and a half.
        /// </summary>
        HalfCharacter = 0x01,
        SameScale = 0x02,
        OneAndHalfCharacter = 0x03,
        TwoCharacters = 0x04,
        TwoAndHalfCharacters = 0x05,
        ThreeCharacters = 0x06,
        ThreeAndHalfCharacters = 0x07,
        FourCharacters = 0x08
    }

    internal enum BeltPrinterFontType : byte
    {
        NormalSizeCharacters = 0x01,
        NormalSizeExternalCharacters = 0x08
    }

    internal enum BeltPrinterFontRotation : byte
    {
        NoRotation = 0x00,
        Degrees90 = 0x01,
        Degrees180 = 0x02,
        Degrees270 = 0x03
    }
}
