using GALVONIA.State.GenericStateMachine;
using GALVONIA.WelraNor.Devices.Classic;
using GALVONIA.WelraNor.Utils;

namespace GALVONIA.WelraNor.FunctionLayer.OMStateMachine
{
    /// <summary>
    /// State on top of the Generic State Machine with knowledge of 'devices' and telegrams.
    /// </summary>
    internal interface IOMState : IState
    {
        /// <summary>
        /// Called for each telegram the device receives while this state is active.
        /// </summary>
        void ProcessReceivedTelegram(ITelegram tele);
        /// <summary>
        /// Settable, so the same state object can be bound to a device after it is created.
        /// </summary>
        IClassicDevice Device { get; set;}
    }
}
