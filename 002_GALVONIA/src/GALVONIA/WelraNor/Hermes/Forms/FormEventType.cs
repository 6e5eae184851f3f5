/*
 * Byte form event codes; POSTBACK_COMPLETE 0x50 matches the HermesFrontendEvent value of the same
 * name.
 */
namespace GALVONIA.WelraNor.Hermes.Forms
{
    internal enum FormEventType : byte
    {
        POSTBACK_COMPLETE = 0x50
    }
}
