/*
 * Byte codes for frontend form and widget commands, clustered by target. Form handling sits at
 * 0x10–0x14 and appearance at 0x20–0x31. Label, button and text box codes run from 0x41 to 0x49,
 * and focus, value and check codes start at 0x50. Click events sit at 0x60, creation and postback
 * at 0x80–0x82, and list records at 0x90 and 0xA0. Paint-and-touch starts at 0xC1, tabs at 0xE1
 * and keyboard at 0xF1.
 */
namespace GALVONIA.WelraNor.Hermes.Forms
{
    /// <summary>
    /// Defines methods of the frontent command message.
    /// </summary>
    internal enum HermesFrontendCommand : byte
    {
        /// <summary>
        /// The only code below 0x10; it sits outside every widget group.
        /// </summary>
        SET_STRING_TABLE_RESOURCE_PATH = 0x02,

        //Form handling - 0x1F
        SHOW = 0x10,
        ENABLE = 0x11,
        SET_SIZE = 0x12,
        SET_LOCATION = 0x13,
        DESTROY = 0x14,

        // Form appearance & behavior - 0x2F
        SET_THEME = 0x20,
        SET_STYLE = 0x21,
        SET_ICON = 0x22,
        CLEAR_ICON = 0x24,
        SET_BUTTONS = 0x31,

        // Label widget - 0x3F
        SET_TEXT = 0x41,
        SET_TEXT_BY_ID = 0x42,
        CLEAR = 0x43,
        SET_TEXT_ORIENTATION = 0x44,

        // Button widget - 0x4F
        SET_MODE = 0x45,

        // Text box widget - 0x5F
        APPEND_TEXT = 0x46,
        APPEND_TEXT_BY_ID = 0x47,
        SET_ALIGNMENT = 0x48,
        BACKSPACE = 0x49,

        // Button / Text box widgets - 0x5F
        SET_FOCUS = 0x50,

        // Progress bar widget - 0x6F
        SET_VALUE = 0x52,

        // Text box widget - 0x7F
        SET_MAXLENGTH = 0x53,

        // Radio & check box widget - 0x8F
        RADIOBUTTON_SET_CHECK = 0x54,
        CHECKBOX_SET_TRISTATE_MODE = 0x55,
        CHECK = 0x56,

        // Form events - 0x9F
        ADD_CLICKED_EVENT_BLOCK = 0x60,
        RESET_CLICKED_EVENT = 0x61,

        CREATE_FORM = 0x80,
        CREATE_WIDGET = 0x81,
        DO_POSTBACK = 0x82,

        // List widget record management - 0x9F
        APPEND_RECORD = 0x90,
        SET_RECORD_DEFINITION = 0x91,
        SET_GROUP_NUMBER_OF_COLUMNS = 0x92,
        INSERT_FIRST_RECORD = 0x93,
        INSERT_RECORD_BEFOR = 0x94,
        INSERT_RECORD_AFTER = 0x95,
        REMOVE_RECORD = 0x96,
        CLEAR_RECORDS = 0x97,
        UPDATE_RECORD = 0x98,
        UPDATE_RECORD_TEMPLATE = 0x99,
        UPDATE_RECORD_CELL = 0x9A,
        UPDATE_TEMPLATE = 0x9B,
        LOAD_RECORD_SET = 0x9C,
        ENSURE_VISIBLE = 0x9D,
        SET_TOP_RECORD = 0x9F,

        // List widget root record management - 0xAF
        APPEND_ROOT_RECORD = 0xA0,
        /// <summary>
        /// Each root record code sits 0x10 above its record counterpart; for example,
        /// SET_RECORD_DEFINITION 0x91 pairs with SET_ROOT_RECORD_DEFINITION 0xA1, and REMOVE_RECORD
        /// 0x96 pairs with REMOVE_ROOT_RECORD 0xA6.
        /// </summary>
        SET_ROOT_RECORD_DEFINITION = 0xA1,
        SET_NUMBER_OF_COLUMNS = 0xA2,
        INSERT_FIRST_ROOT_RECORD = 0xA3,
        INSERT_ROOT_RECORD_BEFOR = 0xA4,
        INSERT_ROOT_RECORD_AFTER = 0xA5,
        REMOVE_ROOT_RECORD = 0xA6,
        CLEAR_ROOT_RECORDS = 0xA7,
        UPDATE_ROOT_RECORD = 0xA8,
        UPDATE_ROOT_RECORD_TEMPLATE = 0xA9,
        UPDATE_ROOT_RECORD_CELL = 0xAA,
        UPDATE_ROOT_TEMPLATE = 0xAB,
        LOAD_ROOT_RECORD_SET = 0xAC,
        ENSURE_ROOT_VISIBLE = 0xAD,
        ENABLE_SCROLLBAR = 0xAE,
        SET_TOP_ROOT_RECORD = 0xAF,
        /// <summary>
        /// Sub-group creation follows the root record block, at 0xB0 for the root and 0xB1 for
        /// groups.
        /// </summary>
        CREATE_ROOT_SUB_GROUP = 0xB0,
        CREATE_SUB_GROUP = 0xB1,

        // Paint_and_Touch widget - 0xCF
        PAINT_TOUCH_SET_COLOR = 0xC1,
        PAINT_TOUCH_SET_LINE_WIDTH = 0xC2,
        PAINT_TOUCH_SET_FONT_SIZE = 0xC3,
        PAINT_TOUCH_DRAW_LINE = 0xC4,
        PAINT_TOUCH_DRAW_CLOSED_PATH = 0xC5,
        PAINT_TOUCH_FILL_CLOSED_PATH = 0xC6,
        PAINT_TOUCH_DRAW_ARC = 0xC7,
        PAINT_TOUCH_DRAW_CIRCLE = 0xCB,
        PAINT_TOUCH_FILL_CIRCLE = 0xCC,
        PAINT_TOUCH_DRAW_RECTANGLE = 0xCD,
        PAINT_TOUCH_FILL_RECTANGLE = 0xCE,
        PAINT_TOUCH_DRAW_TEXT = 0xCF,
        PAINT_TOUCH_DRAW_TEXT_BY_ID = 0xD0,
        PAINT_TOUCH_DRAW_IMAGE = 0xD1,
        PAINT_TOUCH_CLEAR = 0xD2,
        PAINT_TOUCH_TOUCH_RECT = 0xD3,
        PAINT_TOUCH_CLEAR_TOUCH_AREA = 0xD4,
        /// <summary>
        /// Alias of PAINT_TOUCH_SET_COLOR. Together with the highest alias it bounds the draw codes
        /// 0xC1–0xD4, a span that also contains 0xC8–0xCA, which no member uses.
        /// </summary>
        PAINT_TOUCH_LOWEST_DRAW_COMMAND_ID = PAINT_TOUCH_SET_COLOR,
        PAINT_TOUCH_HIGHEST_DRAW_COMMAND_ID = PAINT_TOUCH_CLEAR_TOUCH_AREA,

        // Tab widget - 0xDF
        TABWIDGET_SET_ORIENTATION = 0xE1,
        TABWIDGET_ADD_TABPAGE = 0xE2,
        TABWIDGET_REMOVE_TABPAGE = 0xE3,
        TABWIDGET_SELECT_TABPAGE = 0xE4,
        TABWIDGET_SET_TABTEXT = 0xE5,
        TABWIDGET_SET_TABSIZE = 0xE6,
        TABWIDGET_CREATE_WIDGET_IN_TABPAGE = 0xE7,
        TABWIDGET_SET_TAB_AREA_SIZE = 0xE8,
        TABWIDGET_SET_TABICON = 0xE9,
        TABWIDGET_CLEAR_TABICON = 0xEA,

        // Keyboard widget - 0xF0
        KEYBOARD_SET_KEYBOARD_DEFINITION = 0xF1,
        KEYBOARD_ENABLE_LAYERS = 0xF2,
        KEYBOARD_SELECT_LAYER = 0xF3,

        // Menu widget - 0x30
        CLEAR_MENU = 0x23,

        // Menu Item widget - 0x50
        ADD_MENU_ITEM = 0x50,
        /// <summary>
        /// ENABLE_MENU_ITEM shares 0x52 with SET_VALUE, and ADD_MENU_ITEM shares 0x50 with
        /// SET_FOCUS. C# rejects two case labels with the same value in one switch, and ToString on
        /// such a value may return either name.
        /// </summary>
        ENABLE_MENU_ITEM = 0x52
    }
}
