using System.Collections.Generic;
using GALVONIA.WelraNor.Utils;

namespace GALVONIA.WelraNor.OMCmdSequences
{
    /// <summary>
    /// Base command set shared by the classic and Hermes devices.
    /// </summary>
    internal interface ICommands
    {

        /// <summary>
        /// Sends a command sequence (ICommand).
        /// </summary>
        /// <param name="data">Raw data sequence to send</param>
        /// <returns>An ICommand instance (use Set method to complete the sequence).</returns>
        ICommand SendSequence(IList<byte> data);
        /// <summary>
        /// Sends a command sequence (ICommand).
        /// </summary>
        /// <param name="data">Raw data sequence to send</param>
        /// <returns>An ICommand instance (use Set method to complete the sequence).</returns>
        ICommand SendSequence(params byte[] data);

        /// <summary>
        /// Gets or sets a command list.
        /// </summary>
        ICommandList CommandList
        {
            // The list that collects queued commands.
            get;
            set;
        }
    }
}
