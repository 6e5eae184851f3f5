namespace GALVONIA.WelraNor.Hermes.Forms
{
    /// <summary>
    /// Represents the types of a button event.
    /// </summary>
    internal enum ButtonEventType : byte
    {
        /// <summary>
        /// These values differ from GestureType, which starts at 3.
        /// </summary>
        CLICK = 0x00,
        DRAG_UP = 0x01,
        DRAG_DOWN = 0x02,
        DRAG_LEFT = 0x03,
        DRAG_RIGHT = 0x04,
    }
}
