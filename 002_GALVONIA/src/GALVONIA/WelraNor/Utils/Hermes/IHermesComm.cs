using System;
using System.Collections.Generic;

namespace GALVONIA.WelraNor.Utils.Hermes
{
  /// <summary>
  /// Interface representing the basic features for Hermes type communication
  /// </summary>
  internal interface IHermesComm : IDisposable
  {
    /// <summary>
    /// Sends a hermes command block to a client
    /// </summary>
    /// <param name="receiverId">The id of the device that should receive the command, this is the OMan serial number</param>
    /// <param name="commandBlocks">The hermes command block that should be sent</param>
    void Send(int receiverId, IEnumerable<RawCommandBlock> commandBlocks);

    /// <summary>
    /// Event that gets fired when data is being received
    /// </summary>
    event EventHandler<CommandBlocksReceivedEventArgs> Received;
  }
}
