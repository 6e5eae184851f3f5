namespace GALVONIA.WelraNor.OMCmdSequences.Classic.Legic
{
    /// <summary>
    /// LEGIC reader commands.
    /// </summary>
    internal interface ILegicCommands
    {
        ILegicCommand DevaluateCash(string searchUID, int index, int value);
        ILegicCommand RevaluateCash(string searchUID, int index, int value);
        ILegicCommand ReadCash(int index);
        ILegicReadDataCommand ReadData(int dataAddress, int dataLength, int searchIndex, int stampLength);
        Utils.ICommand ReadUIDs(int timeout);
        Utils.ICommand ReadUIDs(int timeout, bool clearKeyActivationEnabled, bool enableCardReader);
        Utils.ICommand SetCashOptions(int timeout, int cashTimeout, int cashRetries, int sscApplication, int objectNumber, int currency);
    }

    /// <summary>
    /// A LEGIC command that searches a segment first.
    /// </summary>
    internal interface ILegicCommand : Utils.ICommand
    {
        SearchSegmentProperties SearchProperties { get; set; }
    }

    /// <summary>
    /// Reads data from a LEGIC segment.
    /// </summary>
    internal interface ILegicReadDataCommand : ILegicCommand
    {
        int DataAddress { get; set; }
        int DataLength { get; set; }
    }
}
