/*
 * Base for states of ILeo2 devices: Device and Commands hide the base ones with casts to ILeo2 and
 * ILeo2Commands, returning null, asserted only in debug builds, on a mismatch. Construction and
 * each access are logged at debug level.
 */
using GALVONIA.WelraNor.Utils;
using GALVONIA.WelraNor.Devices;
using GALVONIA.WelraNor.OMCmdSequences;
using GALVONIA.WelraNor.OMCmdSequences.Classic;
using GALVONIA.WelraNor.Devices.Classic;
using NLog;

namespace GALVONIA.WelraNor.FunctionLayer.OMStateMachine
{
	internal abstract class Leo2State: OMStateImpl
	{
		private static Logger _logger = LogManager.GetLogger("GALVONIA.WelraNor.FunctionLayer.OMStateMachine.LEO2OMStateImpl");
		#region c'tors
		public Leo2State()
		{
			_logger.Debug("LEO2OMStateImpl.LEO2OMStateImpl");
		}
#endregion


		#region from OMStateImpl
		protected new ILeo2 Device
		{
			get
			{
				_logger.Debug("LEO2OMStateImpl.Device get");
				ILeo2 device = base.Device as ILeo2;
				System.Diagnostics.Debug.Assert(device != null);
				return device;
			}
			// Unlike the getter, the setter takes an ILeo2, so only that kind of device can be
			// stored through this property.
			set
			{
				_logger.Debug("LEO2OMStateImpl.Device set");
				base.Device = value; 
			}
		}

		protected new ILeo2Commands Commands
		{
			get
			{
				_logger.Debug("LEO2OMStateImpl.Commands get");
				ILeo2Commands commands = base.Commands as ILeo2Commands;
				System.Diagnostics.Debug.Assert(commands != null);
				return commands;
			}
		}
#endregion
	}
}
