namespace GALVONIA.WelraNor.Hermes.Forms
{
    /// <summary>
    /// Defines modes in which the check box works.
    /// </summary>
    internal enum CheckBoxMode
    {
        /// <summary>
        /// TRISTATE allows INDETERMINATE.
        /// </summary>
        NORMAL = 0x00,
        TRISTATE = 0x01
    }
}
