namespace GALVONIA.WelraNor.Hermes.Forms
{
    /// <summary>
    /// Positions in the data of a command block a widget receives: the command byte, then its
    /// data.
    /// </summary>
    internal enum CommandBlockPacket
    {
        CommandID = 0,
        Data = 1
    }
}
