using System;
using GALVONIA.WelraNor.Devices;
using GALVONIA.WelraNor.Hermes.Commands;
using GALVONIA.WelraNor.Hermes.Resources;
using GALVONIA.WelraNor.Hermes.Data;

namespace GALVONIA.WelraNor.Hermes
{
    /// <summary>
    /// Defines a Hermes Device.
    /// </summary>
    internal interface IHermesDevice : IDevice
    {
        /// <summary>
        /// Raised before data is sent to the device, so subscribers can queue their last commands
        /// first.
        /// </summary>
        event EventHandler PreTransmit;
        /// <summary>
        /// Provides methods to send and process commands to a Hermes device.
        /// </summary>
        /// <value>
        /// Macros commands.
        /// </value>
        IHermes Commands { get; }

        /// <summary>
        /// Provides methods to manage device resources like images, string tables and forms.
        /// </summary>
        /// <value>
        /// The resources.
        /// </value>
        IResources Resources { get; }

        /// <summary>
        /// Provides methods to manage data.
        /// </summary>
        /// <value>
        /// The data.
        /// </value>
        IData Data { get; }


        /// <summary>
        /// Runs a delegate on the device's own execution context, so callers do not touch device
        /// state from other threads.
        /// </summary>
        IAsyncResult BeginInvoke(Delegate method, params object[] args);
        /// <summary>
        /// Blocks until the call started by BeginInvoke ends and returns its result.
        /// </summary>
        object EndInvoke(IAsyncResult asyncResult);
    }
}
