namespace GALVONIA.WelraNor.DataLayer
{
    /// <summary>
    /// The server side of the data layer: the classic telegram path and the Hermes path, as
    /// <see cref="IDataClient"/> is on the client side.
    /// </summary>
    internal interface IDataServer : GALVONIA.WelraNor.Utils.IOMComm, GALVONIA.WelraNor.Utils.Hermes.IHermesComm
    {
    }
}
