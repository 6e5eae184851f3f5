namespace GALVONIA.WelraNor.Hermes.Forms
{
    /// <summary>
    /// Defines modes on which a text box will work.
    /// </summary>
    internal enum TextboxMode : byte
    {
        /// <summary>
        /// PASSWORD hides the input.
        /// </summary>
        NORMAL = 0x00,
        PASSWORD = 0x01
    }
}
