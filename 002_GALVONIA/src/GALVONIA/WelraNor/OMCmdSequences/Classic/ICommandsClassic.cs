namespace GALVONIA.WelraNor.OMCmdSequences.Classic
{
    /// <summary>
    /// Values are the high bits of a mode byte: 0x00, 0x40 and 0x80.
    /// </summary>
    internal enum EditStringMode
    {
        /// <summary>
        /// Clear existing text.
        /// </summary>
        Clear = 0x00,
        /// <summary>
        /// Edit existing text.
        /// </summary>
        Edit = 0x40,
        /// <summary>
        /// Overwrite portion of text.
        /// </summary>
        Override = 0x80
    }

    /// <summary>
    /// Dynamic types have the high bit set (0x8x or 0xFF); static types do not.
    /// </summary>
    internal enum FileExtension
    {
        /// <summary>
        /// Screen file type.
        /// </summary>
        DYNAMIC_SCREEN = 0x82,
        /// <summary>
        /// List file type.
        /// </summary>
        DYNAMIC_LIST = 0x81,
        /// <summary>
        /// Icon file type.
        /// </summary>
        DYNAMIC_ICON = 0x86,
        /// <summary>
        /// System file type.
        /// </summary>
        DYNAMIC_SYSTEM = 0x83,
        /// <summary>
        /// User/Panel file type.
        /// </summary>
        DYNAMIC_USER = 0xFF,
        /// <summary>
        /// Font file type.
        /// </summary>
        STATIC_FONT = 0x05,
        /// <summary>
        /// Icon file type.
        /// </summary>
        STATIC_ICON = 0x06,
        /// <summary>
        /// List file type.
        /// </summary>
        STATIC_LIST = 0x01,
        /// <summary>
        /// Macro file type.
        /// </summary>
        STATIC_MACRO = 0x02,
        /// <summary>
        /// Screen file type.
        /// </summary>
        STATIC_SCREEN = 0x07,
        /// <summary>
        /// User/Panel file type.
        /// </summary>
        STATUC_USER = 0x7F
    }
}
