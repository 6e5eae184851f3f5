namespace GALVONIA.WelraNor.Hermes.Forms
{
    /// <summary>
    /// Defines the widgets orientation
    /// </summary>
    internal enum TabOrientation : byte
    {
        /// <summary>
        /// Starts at 1.
        /// </summary>
        HORIZONTAL = 0x01,
        VERTICAL_LEFT = 0x02,
        VERTICAL_RIGHT = 0x03
    }
}
