namespace GALVONIA.WelraNor.Hermes.Bluetooth
{
    /// <summary>
    /// A belt printer job: its commands are sent now and the result comes as BeltprinterEventArgs.
    /// </summary>
    internal interface IBeltPrinterJob : IJob<IBeltPrinterCommands, BeltprinterEventArgs>
    {
    }
}
