/*
 * Handles the DEVICE service of a Hermes device. It listens to command blocks from ServiceBase and
 * handles only those with ID 0, dispatching on the first command byte. A session start is turned
 * into power-on data and passed to HermesDevice.OnReceivedPowerOn. Flip-state and power-state
 * events raise FlipStateChanged or PowerStateChanged, with the state taken from the second byte.
 * The enable methods queue one-byte commands on the same service. Reset drops all event
 * subscribers.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using GALVONIA.WelraNor.Hermes;
using GALVONIA.WelraNor.Hermes.Commands;
using GALVONIA.WelraNor.ProtocolLayer;


namespace GALVONIA.WelraNor.Hermes.DeviceService
{
    /// <internal />
    class DeviceService : ServiceBase, IDeviceService
    {
        //This needs to be synchronized, because it's called from the receive Thread
        private EventHandler<FlipStateChangedEventArgs> _flipStateChanged;
        /// <summary>
        /// Like the flip handler, this is changed only through the synchronized accessors and
        /// Reset.
        /// </summary>
        private EventHandler<PowerStateChangedEventArgs> _powerStateChanged;
        internal enum DevCmds : int
        {
            START_SESSION = 1
        }

        public DeviceService(Devices.Hermes.HermesDevice target)
            : base(target, Hermes.Commands.HermesService.DEVICE)
        {
            base.ReceivedCommandBlock += new EventHandler<ReceivedCommandBlockEventArgs>(DeviceService_ReceivedCommandBlock);
        }
        /// <summary>
        /// Blocks with any ID other than 0 are ignored.
        /// </summary>
        void DeviceService_ReceivedCommandBlock(object sender, ReceivedCommandBlockEventArgs e)
        {
            int serviceId = e.Block.ID;

            // Device command
            if (serviceId == 0) HandleServiceCommandBlock(e.Block);
        }

        private void HandleServiceCommandBlock(ICommandBlock cmdBlock)
        {
            // Byte 0 selects the case. The flip and power cases read the new state from byte 1.
            byte cmd = cmdBlock.CommandData[0];
            switch (cmd)
            {
                case (byte)DevCmds.START_SESSION :
                    // The factory picks the power-on data object for this block, and Parse then
                    // fills it from the same block.
                    DeviceEVENTPowerOn pwOnData =  DeviceEVENTPowerOnFactory.BuildPWOnData(cmdBlock);
                    pwOnData.Parse(cmdBlock);
                    this.ReceivedPowerOn(pwOnData);
                    break;
                #region SMDiag
                case (byte)DeviceEvent.FLIP_STATE_CHANGED:
                    if (_flipStateChanged != null) _flipStateChanged(this, new FlipStateChangedEventArgs((FlipState)cmdBlock.CommandData[1]));
                    break;
                case (byte)DeviceEvent.POWER_STATE_CHANGED:
                    if (_powerStateChanged != null) _powerStateChanged(this, new PowerStateChangedEventArgs((PowerState)cmdBlock.CommandData[1]));
                    break;
                #endregion
                default:
                    // An unknown command byte throws inside the ReceivedCommandBlock handler, so
                    // the exception reaches whatever raised that event.
                    throw new Exception("Unknown command in DeviceService command block received. cmd=0x" + cmd.ToString("X02"));
            }
        }

        void ReceivedPowerOn(DeviceEVENTPowerOn data)
        {
                ((Devices.Hermes.HermesDevice)this.Device).OnReceivedPowerOn(data);
        }

        #region SMDiag
        /// <summary>
        /// Queues a one-byte command block with ID 0 on the DEVICE service, the same ID that
        /// incoming device events carry.
        /// </summary>
        public void EnableFlipStateEvents()
        {
            List<byte> data = new List<byte>();
            data.Add((byte)DeviceCommand.ENABLE_FLIPSTATE_EVENTS);
            base.Device.Commands.AddCMDBlock((int)HermesService.DEVICE, 0, ProtocolFactory.CreateCommand(data));
        }

        public void EnablePowerStateEvents()
        {
            List<byte> data = new List<byte>();
            data.Add((byte)DeviceCommand.ENABLE_POWERSTATE_EVENTS);
            base.Device.Commands.AddCMDBlock((int)HermesService.DEVICE, 0, ProtocolFactory.CreateCommand(data));
        }
        #endregion

        /// <summary>
        /// MethodImplOptions.Synchronized on these instance accessors locks the DeviceService
        /// instance, so concurrent add and remove calls run one at a time.
        /// </summary>
        public event EventHandler<FlipStateChangedEventArgs> FlipStateChanged
        {
            [MethodImplAttribute(MethodImplOptions.Synchronized)]
            add
            {
                _flipStateChanged += value;
            }
            [MethodImplAttribute(MethodImplOptions.Synchronized)]
            remove
            {
                _flipStateChanged -= value;
            }
        }

        public event EventHandler<PowerStateChangedEventArgs> PowerStateChanged
        {
            [MethodImplAttribute(MethodImplOptions.Synchronized)]
            add
            {
                _powerStateChanged += value;
            }
            [MethodImplAttribute(MethodImplOptions.Synchronized)]
            remove
            {
                _powerStateChanged -= value;
            }
        }

        /// <summary>
        /// Clears both handler fields directly, outside the lock the accessors use.
        /// </summary>
        internal void Reset()
        {
            _flipStateChanged = null;
            _powerStateChanged = null;
        }
    }

    class FlipStateChangedEventArgs : EventArgs
    {
        FlipState _flipState;

        public FlipStateChangedEventArgs(FlipState flipState)
        {
            _flipState = flipState;
        }

        public FlipState FlipState
        {
            get { return _flipState; }
        }
    }

    class PowerStateChangedEventArgs : EventArgs
    {
        PowerState _powerState;

        public PowerStateChangedEventArgs(PowerState powerState)
        {
            _powerState = powerState;
        }

        public PowerState PowerState
        {
            get { return _powerState; }
        }
    }
}
