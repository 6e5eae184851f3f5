using System.Collections.Generic;

namespace GALVONIA.WelraNor.FunctionLayer.OMStateMachine
{
    /// <summary>
    /// Stores any information about the general state in which the device is
    /// like PowerOn Telegram (needed often in state machine) etc.
    /// </summary>
    internal interface IDeviceDataRepository  
    {
        /// <summary>
        /// States kept by name so a state machine can reuse them instead of building them again.
        /// </summary>
        IDictionary<string, IOMState> States { get;}
        /// <summary>
        /// The last power-on state, kept here because many states need it.
        /// </summary>
        IOMState PowerOn { get; set; }
        /// <summary>
        /// Free-form values shared between states, keyed by name; the value type is not checked.
        /// </summary>
        IDictionary<string, object> Data { get; }
    }
}
