using System;

namespace GALVONIA.WelraNor.Utils.Hermes
{
  /// <summary>
  /// Interface representing a communication channel for hermes commands that can handle multiple connections
  /// </summary>
  internal interface IHermesCommChannel : IHermesComm
  {
    /// <summary>
    /// Disconnects an OManager with the given serial number
    /// </summary>
    /// <param name="serialNumber">The serial number of of the OManager to disconnect</param>
    void DisconnectClient(int serialNumber);

    /// <summary>
    /// Event that gets fired when a client has connected
    /// </summary>
    event EventHandler<ClientConnectedEventArgs> ClientConnected;
  }
}
