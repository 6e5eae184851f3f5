using System.Collections.Generic;
using GALVONIA.WelraNor.Hermes.Commands;

namespace GALVONIA.WelraNor.Hermes.Bluetooth
{
    /// <summary>
    /// Represents an interface for a command block 
    /// </summary>
    internal interface ICommandBlockSource
    {
        /// <summary>
        /// Blocks are kept in list order, which is the order they are sent in.
        /// </summary>
        IList<ICommandBlock> CommandBlocks { get; }
    }
}
