/*
 * Builds the fixed five-byte sequence 27, 183, 1, 1, x for reading UIDs and sends it through the
 * shared base builder. The last byte packs a timeout of 0 to 60 into its low six bits. Bit 6 is
 * set from clearKeyActivationEnabled and bit 7 from enableCardReader or always. Because 60 is
 * below 64, the timeout never reaches the flag bits.
 */
using System;
using System.Runtime.InteropServices;
using GALVONIA.WelraNor.ProtocolLayer;
using GALVONIA.WelraNor.Serialization;
using GALVONIA.WelraNor.OMCmdSequences.Classic.Legic;
using GALVONIA.WelraNor.Utils;

namespace GALVONIA.WelraNor.OMCmdSequences.Classic.IsoTXP
{
    /// <summary>
    /// Implements the IIsoTxpCommands interface for building command instances
    /// </summary>
    [Guid("939337A1-227C-49a0-ACC5-E43552EE57CD")]
    [ClassInterfaceAttribute(ClassInterfaceType.None)]
    [ComVisibleAttribute(true)]
    [System.Diagnostics.DebuggerStepThrough()]
    internal class IsoTxpCommandBuilder : IIsoTxpCommands
    {
        private CommandBuilder _baseCmdBuilder;

        internal IsoTxpCommandBuilder(CommandBuilder baseCmdBuilder)
            : base()
        {
            _baseCmdBuilder = baseCmdBuilder;
        }

        protected void CommandCreated(ICommand cmd)
        {
            _baseCmdBuilder.CommandCreated(cmd);
        }

        protected ICommand SendSequence(byte[] data)
        {
            return _baseCmdBuilder.SendSequence(data);
        }

        #region IIsoTxpCommands Members

        /// <see cref="IIsoTxpCommands.ReadUIDs(int)"/>
        public ICommand ReadUIDs(int timeout)
        {
            // The range is checked first so that the low six bits stay clear of the flag bits.
            if (timeout > 60 || timeout < 0)
            {
                throw new ArgumentOutOfRangeException(
                    "IsoTxpCommandBuilder.ReadUIDs: Parameter timeout is out of range. Valid values: 0 to 60");
            }
            // This overload always sets bit 7 and leaves bit 6 clear, so timeout 30 gives 0x9E.
            return SendSequence(CreateReadUID(timeout | 0x80)); // enable responses
        }

        /// <see cref="IIsoTxpCommands.ReadUIDs(int,bool,bool)"/>
        public ICommand ReadUIDs(int timeout, bool clearKeyActivationEnabled, bool enableCardReader)
        {
            if (timeout > 60 || timeout < 0)
            {
                throw new ArgumentOutOfRangeException(
                    "IsoTxpCommandBuilder.ReadUIDs: Parameter timeout is out of range. Valid values: 0 to 60");
            }

            // Each flag sets or clears only its own bit. Timeout 30 with both flags true gives 30
            // | 0x40 | 0x80 = 0xDE; with both false it stays 30.
            timeout = clearKeyActivationEnabled ? (timeout | 0x40) : (timeout & (~0x40));
            timeout = enableCardReader ? (timeout | 0x80) : (timeout & (~0x80));

            return SendSequence(CreateReadUID(timeout));
        }

        private byte[] CreateReadUID(int timeout)
        {
            return new byte[] { 27, 183, 1, 1, (byte)timeout };
        }

        #endregion
    }
}
