/*
 * Int-backed widget type codes, which ICreateWidgetCommand.Type carries. Basic widgets run from
 * 0x00 to 0x07, menus, lists, text boxes and progress bars start at 0x40, and paint-and-touch and
 * fax sit at 0x50.
 */
namespace GALVONIA.WelraNor.Hermes.Forms
{
    /// <summary>
    /// Represents the different types of a widget.
    /// </summary>
    internal enum WidgetType
    {
        LABEL = 0x00,
        BUTTON = 0x01,
        TOGGLEBUTTON = 0x02,
        PANEL = 0x03,
        KEYBOARD = 0x04,
        RADIOBUTTON = 0x05,
        CHECKBOX = 0x06,
        TABWIDGET = 0x07,

        DROP_DOWN_MENU = 0x40,

        LIST = 0x44,
        TEXTBOX = 0x45,
        PROGRESSBAR = 0x46,

        PAINT_AND_TOUCH = 0x50,

        FAX = 0x51
    }
}
