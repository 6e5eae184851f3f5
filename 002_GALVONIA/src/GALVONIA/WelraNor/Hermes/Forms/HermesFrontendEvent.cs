/*
 * Byte frontend event codes grouped by high nibble: clicks at 0x0_, message box and popup at 0x1_,
 * list cells at 0x2_, tabs at 0x3_, text at 0x4_ and postback at 0x5_.
 */
namespace GALVONIA.WelraNor.Hermes.Forms
{
    internal enum HermesFrontendEvent : byte
    {
        CLICKED = 0x01,
        CHECK_CHANGED = 0x02,

        MESSAGEBUTTONCLICKED = 0x10,
        POPUP_CANCELLED = 0x11,

        CELL_EVENT = 0x20,
        COLLAPSED = 0x21,
        EXPANDED = 0x22,

        TAB_SELECTED = 0x30,

        TEXT = 0x41,

        POSTBACK_COMPLETE = 0x50,

        FAX = 0x61
    }
}
