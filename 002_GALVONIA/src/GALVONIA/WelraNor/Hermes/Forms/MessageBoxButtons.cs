using System;

namespace GALVONIA.WelraNor.Hermes.Forms
{
    /// <summary>
    /// Defines the message box button combinations displayed in a message box.
    /// </summary>
    [Flags]
    internal enum MessageBoxButtons : byte
    {
        /// <summary>
        /// Built from MessageBoxCloseReason bits: OKAY_CANCEL is 0x01 | 0x02 and YES_NO is 0x04 |
        /// 0x08.
        /// </summary>
        OKAY = 0x01,
        OKAY_CANCEL = 0x03,
        YES_NO = 0x0C
    }
}
