/*
 * Result codes for a belt printer job. The enum is int-backed and holds values up to 0xFD10, so
 * the codes do not fit in a byte. OKAY is 0xAAFF rather than zero, and 0x0000 means no printer
 * selected.
 */
namespace GALVONIA.WelraNor.Hermes.Bluetooth
{
    internal enum BeltPrinterJobResultCode
    {
        OKAY = 0xAAFF,
        NO_PRINTER_SELECTED = 0x0000,
        PRINTER_NOT_FOUND = 0x0001,
        TRANSMIT_ERROR = 0x0002,
        BT_MODULE_ERROR = 0x0010,
        PRINTER_COVER_OPEN = 0xFD01,
        OUT_OF_PAPER = 0xFD02,
        START_MARKER_OF_PAPER_NOT_FOUND = 0xFD03,
        THERMAL_HEAD_TEMPERATURE_ABNORMAL = 0xFD04,
        MEMORY_ERROR = 0xFD05,
        LOW_BATTERY = 0xFD06,
        GENERAL_ERROR = 0xFD07,
        MCU_ERROR = 0xFD08,
        NO_RESPONSE = 0xFD10,
        DATA_ERROR = 0xFC00,
        OVERFLOW = 0xFC01,
        COMMAND_ERROR = 0xFC80,
        BUFFER_OVERFLOW = 0xFCF0
    }
}
