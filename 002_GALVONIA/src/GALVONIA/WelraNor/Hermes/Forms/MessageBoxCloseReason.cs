using System;

namespace GALVONIA.WelraNor.Hermes.Forms
{
    /// <summary>
    /// Defines the reasons the message box was closed.
    /// </summary>
    [Flags]
    internal enum MessageBoxCloseReason : byte
    {
        /// <summary>
        /// Single bits, matching the bits in MessageBoxButtons.
        /// </summary>
        OKAY = 0x01,
        CANCEL = 0x02,
        YES = 0x04,
        NO = 0x08
    }
}
