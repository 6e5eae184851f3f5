using NLog;

namespace GALVONIA.WelraNor.FunctionLayer.OMStateMachine
{
    using System;
    using GALVONIA.WelraNor.Devices;
    using GALVONIA.WelraNor.Devices.Classic;
    using GALVONIA.WelraNor.FunctionLayer.OMStateMachine;
    using GALVONIA.WelraNor.Utils;
    using GALVONIA.State.GenericStateMachine;

    /// <summary>
    /// State context driving the state machine of a classic device
    /// </summary>
    internal class OMDeviceAppContextImpl : GenericStateContext
    {
        #region private vars

        /// <summary>
        /// Reference to the Target IClicassicDevice
        /// </summary>
        private IClassicDevice _targetDevice;

        /// <summary>
        /// Delegate to the InitialStateBuilder method
        /// </summary>
        private BuildInitialStateDelegate _initialStateBuilder = null;

        ///<summary>
        /// Flag indicating that a restart is in progress
        /// </summary>
        private bool _restartInProgress = false;

        #endregion private vars

        /// <summary>
        /// c'tor
        /// </summary>
        /// <param name="initialStateBuilder"></param>
        /// <param name="device"></param>
        public OMDeviceAppContextImpl(BuildInitialStateDelegate initialStateBuilder, IClassicDevice device)
        {
            // check parameter
            System.Diagnostics.Trace.Assert(initialStateBuilder != null);
            // Trace.Assert stays active in release builds, but by default it only reports the
            // failure and construction continues.
            System.Diagnostics.Trace.Assert(device != null);
            // set members
            this.InitialStateBuilder = initialStateBuilder;
            this._targetDevice = device;
            // Every telegram from the device is routed to the current state from here on. The
            // device's event keeps this context reachable for as long as the device exists.
            this._targetDevice.ReceivedTelegram += new EventHandler<ReceivedTelegramEventArgs>(_targetDevice_ReceivedTelegram);
        }

        /// <summary>
        /// Delegate to the InitialStateBuilder method: CanNOT be null.
        /// </summary>
        public BuildInitialStateDelegate InitialStateBuilder
        {
            get
            {
                return this._initialStateBuilder;
            }
            set
            {
                // Debug.Assert exists only in debug builds. In release a null builder is accepted,
                // and the next Restart throws a NullReferenceException when it invokes it.
                System.Diagnostics.Debug.Assert(value != null);
                this._initialStateBuilder = value;
            }
        }

        /// <summary>
        /// Event Hanlder for ReceivedTelegram event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _targetDevice_ReceivedTelegram(object sender, ReceivedTelegramEventArgs e)
        {
            this.ProcessReceivedTelegram(e.Telegram);
        }

        /// <summary>
        /// Indicates whether a restart is in progress.
        /// </summary>
        public Boolean IsRestartInProgress
        {
            get
            {
                return this._restartInProgress;
            }
        }

        /// <summary>
        /// Resetets to the initial State
        /// </summary>
        protected void Restart(ITelegram powerOnTele)
        {
            // build new InitialState
            IState firstState = this.InitialStateBuilder(this._targetDevice, this);
            // A null start state means no build handler is registered for this device type. The
            // telegram is then dropped and the context stays unchanged, so the next telegram tries
            // the restart again.
            if (firstState == null)
            {
                return;
            }

            // mark in progress
            this._restartInProgress = true;

            // execute transition
            this.ExecuteTransition(firstState);

            // pass the powerOn Telegram
            IOMState omStartState = this._curState as IOMState;
            // The start state is handed the same telegram that caused the restart, so it can
            // answer that power-on or login directly.
            if (omStartState == null)
            {
                throw new Exception("Internal ERROR: Only state from type IOMState are allowed.");
            }
            omStartState.ProcessReceivedTelegram(powerOnTele);
        }

        /// <summary>
        /// Event Handler for OnStateLeft
        /// </summary>
        /// <param name="oldState"></param>
        /// <param name="nextState"></param>
        protected override void OnStateLeft(IState oldState, IState nextState)
        {
            // handle exit of restart
            if (this._restartInProgress == true)
            {
                // break EOT Late Command Response
                this._targetDevice.CancelResponse();
                // mark completed
                this._restartInProgress = false;
            }
        }

        /// <summary>
        /// Executes a Transition to new State
        /// </summary>
        /// <param name="newState"></param>
        public override void ExecuteTransition(IState newState)
        {
            // A null state is ignored and the current state is kept.
            if (newState != null)
            {
                IOMState oMState = newState as IOMState;
                if (oMState != null)
                {
                    // The device is assigned before the base transition, so the new state already
                    // has it when it is entered.
                    oMState.Device = this._targetDevice;
                    base.ExecuteTransition(newState);
                }
                else
                {
                    throw new ArgumentException("newState must be of type IOMState!");
                }
            }
        }

        /// <summary>
        /// Passes the received telegram to the currently active sate for processing
        /// </summary>
        /// <param name="tele"></param>
        private void ProcessReceivedTelegram(ITelegram tele)
        {
            // check if current state allows for happy processing
            if (this._curState != null)
            {
                IOMState state = this._curState as IOMState;
                if (state == null)
                {
                    throw new Exception("Internal ERROR: Only state from type IOMState are allowed.");
                }
                // Only type-0 telegrams can trigger a restart. Any other telegram goes straight to
                // the current state.
                ITelegramType0 galvoniaPowerOnTele = tele as ITelegramType0;
                if (galvoniaPowerOnTele != null)
                {
                    // Terminals restart on power-on and routers restart on host login. Other
                    // device types, and other instructions, fall through to the current state.
                    switch  (this._targetDevice.DeviceType)
                    {
                        case GALVONIADeviceType.LEO:
                        case GALVONIADeviceType.LEO_2:
                        case GALVONIADeviceType.MAX:
                        case GALVONIADeviceType.DON:
                        case GALVONIADeviceType.HERMES:
                        case GALVONIADeviceType.SOL:
                        case GALVONIADeviceType.OMT:
                            // if we receive powered again start from scratch !
                            if (galvoniaPowerOnTele.Instruction == Type0_Instruction.GALVONIA_POWER_ON_INSTR)
                            {
                                this.Restart(tele);
                                return;
                            }
                            break;
                        case GALVONIADeviceType.ROUTER:
                        case GALVONIADeviceType.ROUTER_LIGHT:
                        case GALVONIADeviceType.ROUTER_OMT:
                        if (galvoniaPowerOnTele.Instruction == Type0_Instruction.HOST_LOGIN_INSTR)
                          {
                            this.Restart(tele);
                          return;
                          }
                          break;
                    }
                }
            
                // forward process to current State if not null
                if (this._curState == null)
                {
                    this.Restart(tele);
                }
                else state.ProcessReceivedTelegram(tele);
            }
            else 
            {
                // With no current state yet, for example on the first telegram, any telegram
                // builds the initial state.
                this.Restart(tele);
            }
        }
    }
}
