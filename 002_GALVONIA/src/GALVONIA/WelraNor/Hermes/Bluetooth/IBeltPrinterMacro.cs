namespace GALVONIA.WelraNor.Hermes.Bluetooth
{
    /// <summary>
    /// A belt printer macro: its commands are stored on the device for later runs.
    /// </summary>
    internal interface IBeltPrinterMacro : IMacro<IBeltPrinterCommands>
    {
    }
}
