/*
 * Watches a device repository and, for each device announced through NewDevice that is a
 * HermesDevice, subscribes to its power-on and error events and raises them again from the
 * manager. Power-on is passed on as DevicePowerOn, carrying the device and its connection type.
 * Errors are passed on unchanged through ErrorProvider. Wiring happens only in the NewDevice
 * handler, which the constructor attaches, so only devices the repository announces after
 * construction are picked up.
 */
using System;
using System.Diagnostics;
using GALVONIA.WelraNor.Devices;
using GALVONIA.WelraNor.Utils;
using GALVONIA.WelraNor.Devices.Hermes;
using GALVONIA.WelraNor.Hermes;
using NLog;

namespace GALVONIA.WelraNor
{
    internal class HermesManager
    {
		private static Logger _logger = LogManager.GetLogger("GALVONIA.WelraNor.Hermes.HermesManager");
        private IDeviceRepository _devRepo = null;

        internal HermesManager(IDeviceRepository devRepo)
        {
            _devRepo = devRepo;

            _devRepo.NewDevice += new EventHandler<DeviceEventArgs>(_devRepo_NewDevice);
        }

        /// <summary>
        /// Every announced device is logged, but only HermesDevice instances get handlers. Other
        /// devices are ignored here.
        /// </summary>
        void _devRepo_NewDevice(object sender, DeviceEventArgs e)
        {
            _logger.Debug("HermesManager._devRepo_NewDevice - dev=" + e.Device.ToString());
            if (e.Device is HermesDevice)
            {
                HermesDevice dev = (HermesDevice)e.Device;
                dev.ReceivedPowerOn += new EventHandler(device_ReceivedPowerOn);
                dev.ErrorProvider += new EventHandler<ErrorProviderEventArgs>(device_ErrorProvider);
            }
        }

        void device_ErrorProvider(object sender, ErrorProviderEventArgs e)
        {
            if (ErrorProvider != null)
                ErrorProvider(this, e);
        }

        /// <summary>
        /// The sender cast cannot fail, because this handler is attached only to HermesDevice
        /// instances. The event args are built only when DevicePowerOn has a subscriber.
        /// </summary>
        void device_ReceivedPowerOn(object sender, EventArgs e)
        {
            if (DevicePowerOn != null)
            {
                HermesDevice dev = (HermesDevice) sender;
                PowerOnEventArgs powerEvent = new PowerOnEventArgs(dev, dev.ConnectionType);
                DevicePowerOn(this, powerEvent);
            }
        }

        public event EventHandler<PowerOnEventArgs> DevicePowerOn;
        internal event EventHandler<ErrorProviderEventArgs> ErrorProvider;
        

        public enum ConnectionType
        {
            RADIO,
            IP
        }

        /// <summary>
        /// The values are fixed at construction: there is no setter, and the constructor is
        /// internal, so only this assembly creates instances.
        /// </summary>
        public class PowerOnEventArgs : EventArgs
        {
            private readonly ConnectionType _connType;
            private IHermesDevice _device;

            public ConnectionType ConnectionType
            {
                get { return _connType; }
            }

            internal PowerOnEventArgs(IHermesDevice device, ConnectionType connType)
            {
                _device = device;
                _connType = connType;
            }

            public IHermesDevice Device
            {
                get { return _device; }
            }
        }
    }
}
