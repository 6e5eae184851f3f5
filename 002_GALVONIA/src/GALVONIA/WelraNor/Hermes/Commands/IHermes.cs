using GALVONIA.WelraNor.OMCmdSequences;
using GALVONIA.WelraNor.Utils;

namespace GALVONIA.WelraNor.Hermes.Commands
{
    /// <inheritdoc />
    /// <summary>
    /// Represents the Hermes device specific commands.
    /// </summary>
    internal interface IHermes : ICommands
    {
        /// <summary>
        /// Wraps data in a command block that addresses the given service and target.
        /// </summary>
        ICommand AddCMDBlock(int serviceID, int targetID, ICommand data);
    }
}
