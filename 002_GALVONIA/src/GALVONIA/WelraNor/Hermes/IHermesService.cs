using System;

using GALVONIA.WelraNor.Utils.Hermes;
using GALVONIA.WelraNor.Hermes.Commands;

namespace GALVONIA.WelraNor.Hermes
{
    /// <summary>
    /// Defines the common functionality for Hermes services
    /// </summary>
    internal interface IHermesService : IDisposable
    {
        /// <summary>
        /// Occurs when a command block has been successfully decoded.
        /// </summary>
        event EventHandler<ReceivedCommandBlockEventArgs> ReceivedCommandBlock;


        /// <summary>
        /// Gets the type of the service.
        /// </summary>
        /// <value>
        /// The type of the service.
        /// </value>
        HermesService ServiceType { get; }

        /// <summary>
        /// Decodes the received command block.
        /// </summary>
        /// <param name="commandBlock">A interface to a raw command block</param>
        /// <returns>true if received command block was a response to a send command block, otherwise false.</returns>
        bool DecodeReceivedComandBlock(RawCommandBlock commandBlock);
    }
}
