/*
 * Telegram type codes; only type 0 is defined, with value 0x00.
 */
namespace GALVONIA.WelraNor.ProtocolLayer
{
    internal enum TelegramType
    {
        GALVONIA_TYPE0 = 0x00
    }
}
