namespace GALVONIA.WelraNor.Hermes.Bluetooth
{
    /// <summary>
    /// Represents a Bluetooth Belt Printer
    /// </summary>
    internal interface IBeltPrinter : IBTService
    {
        /// <summary>
        /// A macro stores its commands on the device for later runs.
        /// </summary>
        IBeltPrinterMacro CreateBeltPrinterMacro();
        /// <summary>
        /// A job sends its commands now and reports the result through Completed.
        /// </summary>
        IBeltPrinterJob CreateBeltPrinterJob();
    }
}
