// Stand-in for the enums of the terminal control's type library (namespace EldaTor), with the
// members KassePelrivexGalvonia uses; the values follow the literal calls beside them.
namespace EldaTor
{
    public enum DEVICE_IDS { DEV_OM = 16 }

    public enum TOUCH_TYPES { NONE = 0, LEFT, RIGHT, MIDDLE_CLICK, MIDDLE_LONG_CLICK, MENGE_KOMPLETT, MENGE_KORREKTUR, PREIS, STORNO }

    public enum READER { NUMPAD = 1 }

    public enum CARD_READER_FLAGS { SELECT_TABLE_NUMBER_MODE = 2, READ_ORDER_CARD = 4 }

    public enum SYSMODES { NUMPAD_MODE = 4 }

    public enum NUMPADFLAGS { NUMPAD_CLEAR = 16 }
}
