using System;
using System.Collections.Generic;
using System.Text;

namespace GALVONIA.WelraNor.Utils.Hermes
{
    /// <summary>
    /// Event raised as part of the EventHandler protocol.
    /// </summary>
    internal class CommandBlocksReceivedEventArgs : EventArgs
    {
        private readonly int _sourceId;
        private readonly IEnumerable<RawCommandBlock> _commandBlocks;

        /// <summary>
        /// Gets the device ID of the command sender.
        /// Use it to determine the origin of a command.
        /// </summary>
        public int SourceId
        {
            get { return _sourceId; }
        }
        /// <summary>
        /// Returns a list of readed cmd blocks.
        /// </summary>
        public IEnumerable<RawCommandBlock> CommandBlocks
        {
            get
            {
                return _commandBlocks;
            }
        }

        public CommandBlocksReceivedEventArgs(int sourceId, IEnumerable<RawCommandBlock> commandBlocks)
        {
            _sourceId = sourceId;
            // The sequence is stored as given, not copied, so ToString enumerates it again each
            // time it is called.
            _commandBlocks = commandBlocks;
        }

        public override string ToString()
        {
            StringBuilder result = new StringBuilder();

            result.Append("GALVONIA.WelraNor.Utils.Hermes.CommandBlocksReceivedEventArgs - ");

            result.Append("sourceID(SNR)=");
            // "X04" pads to at least four hex digits, e.g. serial 26 prints as 001A.
            result.Append(SourceId.ToString("X04"));

            result.Append("; cmdBlocks={");
            // A null sequence passed to the constructor makes this loop throw.
            foreach (RawCommandBlock c in _commandBlocks)
            {
                result.Append("[");
                result.Append(c.ToString());
                result.Append("]");
            }
            result.Append("}");

            return result.ToString();
        }
    }

}
