/*
 * Declares the ISO transponder reader's UID read, either with a timeout alone or with a timeout
 * and the two reader switches.
 */
using GALVONIA.WelraNor.Utils;

namespace GALVONIA.WelraNor.OMCmdSequences.Classic.IsoTXP
{
    /// <summary>
    /// ISO transponder reader commands.
    /// </summary>
    internal interface IIsoTxpCommands
    {
        ICommand ReadUIDs(int timeout);
        ICommand ReadUIDs(int timeout, bool clearKeyActivationEnabled, bool enableCardReader);
    }
}
