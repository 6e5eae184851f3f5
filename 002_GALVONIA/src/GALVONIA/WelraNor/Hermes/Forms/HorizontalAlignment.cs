namespace GALVONIA.WelraNor.Hermes.Forms
{
    /// <summary>
    /// Defines the horizontal alignment of a TextBox.
    /// </summary>
    internal enum HorizontalAlignment : byte
    {
        /// <summary>
        /// Values 0 to 2.
        /// </summary>
        LEFT = 0x00,
        CENTER = 0x01,
        RIGHT = 0x02
    }
}
