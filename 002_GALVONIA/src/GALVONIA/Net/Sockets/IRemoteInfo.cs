namespace GALVONIA.Net.Sockets
{
    /// <summary>
    /// Identifies the remote end of a connection; IIPRemoteInfo adds the IP address and port.
    /// </summary>
    internal interface IRemoteInfo
    {
    }
}
