/*
 * Check box states; INDETERMINATE, at two, goes with the TRISTATE check box mode.
 */
namespace GALVONIA.WelraNor.Hermes.Forms
{
    internal enum CheckBoxState
    {
        UNCHECKED = 0x00,
        CHECKED = 0x01,
        INDETERMINATE = 0x02
    }
}
