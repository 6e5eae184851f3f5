using GALVONIA.WelraNor.Hermes.Commands;

namespace GALVONIA.WelraNor.Hermes.Bluetooth
{
    /// <summary>
    /// Available BT Event of the belt printer service
    /// </summary>
    internal enum BlueToothBeltPrinterEvent
    {
        /// <summary>
        /// Event that reports the result of a print job; the result codes are listed in
        /// BeltPrinterJobResultCode.
        /// </summary>
        PrintOutJobResponse = 0x02
    }
}
