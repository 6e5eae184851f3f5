/*
 * Declares the firmware kinds, font and menu card, with an empty constructor.
 */
using EldaTor;


namespace EldaTor
{
    class Firmware
    {
        public Firmware()
        {
        }

        public enum FirmewareType
        {
            Font,
            MenuCard
        }

    }
}
