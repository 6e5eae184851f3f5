/*
 * Event data pairing a device with the state context created for it; serial number and device type
 * are read from the device each time they are requested.
 */
using System;
using GALVONIA.WelraNor.Devices;
using GALVONIA.State.GenericStateMachine;

namespace GALVONIA.WelraNor.FunctionLayer
{
	internal class CreatingNewStateMachineEventArgs : EventArgs
	{
		private IStateContext _context;

		private IDevice _device;

#region c'tors
		internal CreatingNewStateMachineEventArgs(IDevice device, IStateContext context)
		{
			_device = device;
			_context = context;
		}
#endregion


#region Properties
		public int DeviceSerialNumber
		{
			get
			{
				return _device.SerialNumber;
			}
		}

		public GALVONIADeviceType DeviceType
		{
			get
			{
				return _device.DeviceType;
			}
		}

		public IDevice Device
		{
			get
			{
				return _device;
			}
		}

		public IStateContext Context
		{
			get
			{
				return _context;
			}
		}
#endregion
	}
}
