namespace GALVONIA.WelraNor.Utils
{
    /// <summary>
    /// Result code in data[0] of the router's TELE_ACK telegram.
    /// </summary>
    internal enum ACKInstruction : byte
    {
        OKFromBase = 0x00,
        BootLoaderFinishedOK = 0x01
    }

    /// <summary>
    /// Sub-command in data[0] of a CONFIG_GONFIGURATION telegram.
    /// </summary>
    internal enum ProgrammingInstruction : byte
    {
        WriteConfigTelegram = 0x01
    }
}
