namespace GALVONIA.WelraNor.FunctionLayer.OMStateMachine
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using GALVONIA.WelraNor.Devices;
    using GALVONIA.WelraNor.Devices.Classic;
    using GALVONIA.WelraNor.ProtocolLayer;
    using GALVONIA.State.GenericStateMachine;

    /// <summary>
    /// <see cref="StateMachine"/> is the factory for building all state machines:
    /// Therefore it hooks up to the service provided by the <see cref="IDeviceRepository"/>
    /// and waits for new devices. It then sets up a new instance of <see cref="OMDeviceAppContextImpl"/>
    /// for each new device.
    /// For programmatic use the standard ctor has to be used. The StateMachine then automatically listens
    /// for new devices. 
    /// </summary>
    internal class StateMachine
    {
        /// <summary>
        /// Special <see cref="EventArgs"/> provide a container for all device specific data obtained 
        /// during creation of state machines.
        /// </summary>
        /// <typeparam name="STATE_TYPE">the sate machine Type to use</typeparam>
        /// <typeparam name="DEVICE_TYPE">the device Type to use</typeparam>
        public class BuildStateMachineEventArgs<STATE_TYPE, DEVICE_TYPE> : EventArgs
            where STATE_TYPE : IOMState
            where DEVICE_TYPE : IDevice
        {
            private DEVICE_TYPE _device;
            /// <summary>
            /// Each event args gets its own repository, so every build starts with empty states and
            /// data.
            /// </summary>
            private IDeviceDataRepository _deviceData = new DeviceDataRepository();

            internal BuildStateMachineEventArgs(DEVICE_TYPE device)
            {
                this._device = device;
            }

            /// <summary>
            /// Specific Device (typed).
            /// </summary>
            public DEVICE_TYPE Device
            {
                get
                {
                    return this._device;
                }
            }

            /// <summary>
            /// Samples to be collected during the creation of the StateMachines. Obtainable via <see cref="IDevice.Tag"/>.
            /// </summary>
            public IDeviceDataRepository DeviceData
            {
                get
                {
                    return this._deviceData;
                }
            }
        }

        /// <summary>
        /// Defines the Signature for state machine build events
        /// </summary>
        /// <typeparam name="STATE_TYPE"></typeparam>
        /// <typeparam name="DEVICE_TYPE"></typeparam>
        public delegate void BuildStateMachineEventHandler<STATE_TYPE, DEVICE_TYPE>(object sender, BuildStateMachineEventArgs<STATE_TYPE, DEVICE_TYPE> e)
            where STATE_TYPE : IOMState
            where DEVICE_TYPE : IDevice;


        /// <summary>
        /// Event for the Creation of a (device specific) state machine.
        /// </summary>
        public event BuildStateMachineEventHandler<IOMState, IDon> BuildDonStateMachine;

        public event BuildStateMachineEventHandler<IOMState, IMax> BuildMaxStateMachine;

        public event BuildStateMachineEventHandler<IOMState, ILeo2> BuildLeo2StateMachine;

        public event BuildStateMachineEventHandler<IOMState, ILeo> BuildLeoStateMachine;

        public event BuildStateMachineEventHandler<IOMState, IOmt> BuildOmtStateMachine;

        /// <summary>
        /// Method for the Dictionary Tag
        /// </summary>
        private class DeviceDataRepository : IDeviceDataRepository
        {
            /// <summary>
            /// Keys are strings. Adding a key that already exists throws, so handlers must use
            /// unique state names.
            /// </summary>
            private IDictionary<string, IOMState> _states = new Dictionary<string, IOMState>();
            private IOMState _pwOnState;
            private Dictionary<string, object> _contextData = new Dictionary<string, object>();

            /// <summary>
            /// Implements the IDeviceDataRepository
            /// </summary>
            public IDictionary<string, IOMState> States
            {
                get
                {
                    return this._states;
                }
            }

            /// <summary>
            /// Returns the PowerOn Stats from IDeviceDataRepository
            /// </summary>
            public IOMState PowerOn
            {
                get
                {
                    return this._pwOnState;
                }

                set
                {
                    this._pwOnState = value;
                }
            }

            /// <summary>
            /// Returns the Context data dictionary from IDeviceDataRepository
            /// </summary>
            public IDictionary<string, object> Data
            {
                get
                {
                    return this._contextData;
                }
            }
        }
        private static NLog.Logger _logger = NLog.LogManager.GetLogger("GALVONIA.WelraNor.FunctionLayer.StateMachineImpl");
        private IDeviceRepository _devices = null;
        /// <summary>
        /// Standard ctor
        /// </summary>
        /// <param name="devRepo"></param>
        internal StateMachine(IDeviceRepository devRepo)
        {
            this._devices = devRepo;
            // Only devices announced after construction get a state machine. Devices already in
            // the repository are not visited.
            this._devices.NewDevice += new EventHandler<DeviceEventArgs>(_devices_NewDevice);
        }

        /// <summary>
        /// Handles the New Device Event of <see cref="IDeviceRepository"/> this.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _devices_NewDevice(object sender, DeviceEventArgs e)
        {
            _logger.Debug("StateMachineImpl._devices_NewDevice: new Device " + e.Device.ToString() + " detected.");
            // Devices that are not classic get no context, and their Tag is left untouched.
            if (e.Device is IClassicDevice)
            {
                OMDeviceAppContextImpl tag = new OMDeviceAppContextImpl(this.BuildInitialState, e.Device as IClassicDevice);
                // Storing the context in Tag keeps it, and through it this factory's delegate,
                // reachable from the device.
                e.Device.Tag = tag;
            }
        }

        /// <summary>
        /// Creates the initial state of a new state machine depending on the device type
        /// </summary>
        /// <param name="device"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        private IOMState BuildInitialState(IDevice device, IStateContext context)
        {
            switch (device.DeviceType)
            {
                case GALVONIADeviceType.OMT:
                    // Without a subscriber, null is returned, so the device ignores telegrams
                    // until a handler exists and a telegram arrives.
                    if (this.BuildOmtStateMachine != null)
                    {
                        BuildStateMachineEventArgs<IOMState, IOmt> eventData;
                        // The as cast yields null if the device does not implement IOmt. The
                        // handler then receives a null Device.
                        eventData = new BuildStateMachineEventArgs<IOMState, IOmt>(device as IOmt);
                        this.BuildOmtStateMachine(this, eventData);
                        // Tag is set before PowerOn is read, so the states can reach the
                        // repository through the context.
                        context.Tag = eventData.DeviceData;
                        // If the handler left PowerOn unset, this returns null, which has the same
                        // effect as having no handler.
                        return eventData.DeviceData.PowerOn;
                    }
                    else
                    {
                        return null;
                    }

                case GALVONIADeviceType.MAX:
                    if (this.BuildMaxStateMachine != null)
                    {
                        BuildStateMachineEventArgs<IOMState, IMax> eventData;
                        eventData = new BuildStateMachineEventArgs<IOMState, IMax>(device as IMax);
                        this.BuildMaxStateMachine(this, eventData);
                        context.Tag = eventData.DeviceData;
                        return eventData.DeviceData.PowerOn;
                    }
                    else
                    {
                        return null;
                    }

                case GALVONIADeviceType.DON:
                    if (this.BuildDonStateMachine != null)
                    {
                        BuildStateMachineEventArgs<IOMState, IDon> eventData;
                        eventData = new BuildStateMachineEventArgs<IOMState, IDon>(device as IDon);
                        this.BuildDonStateMachine(this, eventData);
                        context.Tag = eventData.DeviceData;
                        return eventData.DeviceData.PowerOn;
                    }
                    else
                    {
                        return null;
                    }

                case GALVONIADeviceType.LEO:
                    if (this.BuildLeoStateMachine != null)
                    {
                        BuildStateMachineEventArgs<IOMState, ILeo> eventData;
                        eventData = new BuildStateMachineEventArgs<IOMState, ILeo>(device as ILeo);
                        this.BuildLeoStateMachine(this, eventData);
                        context.Tag = eventData.DeviceData;
                        return eventData.DeviceData.PowerOn;
                    }
                    else
                    {
                        return null;
                    }

                case GALVONIADeviceType.LEO_2:
                    if (this.BuildLeo2StateMachine != null)
                    {
                        BuildStateMachineEventArgs<IOMState, ILeo2> eventData;
                        eventData = new BuildStateMachineEventArgs<IOMState, ILeo2>(device as ILeo2);
                        this.BuildLeo2StateMachine(this, eventData);
                        context.Tag = eventData.DeviceData;
                        return eventData.DeviceData.PowerOn;
                    }
                    else
                    {
                        return null;
                    }

            // These types are known but have no state machine. Returning null leaves their
            // telegrams unprocessed.
            case GALVONIADeviceType.HERMES:
            case GALVONIADeviceType.SOL:
            case GALVONIADeviceType.ROUTER:
            case GALVONIADeviceType.OMB:
            case GALVONIADeviceType.OMB_SLAVE:
            case GALVONIADeviceType.ROUTER_LIGHT:
            case GALVONIADeviceType.ROUTER_OMT:
                return null;
                // Any other device type throws from inside the telegram event.
                default:
                    string msg = "No handling for " + device.DeviceType.ToString() + " devices implemented.";
                    throw new NotImplementedException(msg);
            }
        }
    }
}
