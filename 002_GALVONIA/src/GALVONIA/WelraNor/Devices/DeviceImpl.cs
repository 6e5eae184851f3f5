/*
 * An abstract base for devices that fixes the device type and serial number at construction. It
 * holds the command interface, which internal code assigns through CommandsInterface while outside
 * callers can only read Commands. Its version stays null until a subclass calls SetVersion, and
 * subclasses supply Transmit.
 */
using System;

using NLog;

using GALVONIA.WelraNor.OMCmdSequences;

namespace GALVONIA.WelraNor.Devices
{
    abstract class DeviceImpl : IDevice
    {
        NLog.Logger _logger = NLog.LogManager.GetLogger("GALVONIA.WelraNor.OMDeviceManagement.DeviceImpl");

        private ICommands _commands = null;
        private int _serialNumber = 0;
        protected GALVONIADeviceType _deviceType;
        private Version _version = null;
        private object _tag = null;

        internal DeviceImpl(GALVONIADeviceType devType, int serialNumber)
        {
            _deviceType = devType;
            _serialNumber = serialNumber;
        }

        internal ICommands CommandsInterface
        {
            get { return _commands; }
            set { _commands = value; }
        }

        public ICommands Commands
        {
            get { return _commands; }
        }

        public GALVONIADeviceType DeviceType
        {
            get { return _deviceType; }
        }

        public int SerialNumber
        {
            get { return _serialNumber; }
        }

        public Version Version
        {
            get { return _version; }
        }

        public object Tag
        {
            get { return _tag; }
            set { _tag = value; }
        }

        public abstract bool Transmit();

        /// <summary>
        /// object.ToString returns the full runtime type name, so serial 1234 gives "&lt;type
        /// name&gt;; SNR=1234; Type=" followed by the device type's text.
        /// </summary>
        public override string ToString()
        {
            return base.ToString() + "; SNR=" + SerialNumber.ToString() + "; Type=" + DeviceType;
        }

        protected void SetVersion(Version version)
		{
			_version = version;
        }
	}
}
