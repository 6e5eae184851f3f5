namespace GALVONIA.WelraNor.Hermes.Forms
{
    /// <summary>
    /// Defines different modes of a scrollbar.
    /// </summary>
    internal enum ScrollbarMode
    {
        /// <summary>
        /// AUTO shows the bar only when needed.
        /// </summary>
        HIDE = 0x00,
        SHOW = 0x01,
        AUTO = 0x02
    }
}
