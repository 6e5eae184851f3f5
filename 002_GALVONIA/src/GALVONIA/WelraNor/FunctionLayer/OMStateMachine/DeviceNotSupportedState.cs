using System;
using GALVONIA.WelraNor.Utils;
using GALVONIA.WelraNor.Devices;
using GALVONIA.WelraNor.OMCmdSequences;
using NLog;

namespace GALVONIA.WelraNor.FunctionLayer.OMStateMachine
{
	/// <summary>
	/// Entered for an unknown device type; on entry it logs the device and shows a message on its
	/// screen.
	/// </summary>
	internal class DeviceNotSupportedState : OMStateImpl
	{
		private static Logger _logger = LogManager.GetLogger("GALVONIA.WelraNor.FunctionLayer.OMStateMachine");
		
		#region c'tors
		public DeviceNotSupportedState()
		{
			this.Load += new EventHandler(DeviceNotSupportedState_Load);
		}
#endregion
		private void DeviceNotSupportedState_Load(object sender, EventArgs e)
		{
			_logger.Warn("DeviceNotSupportedState.DeviceNotSupportedState_Load - Not supported device detected: " + this.Device.ToString());
			// The cast gives null when the device's commands are not Leo commands, and the
			// screen is then left as it is.
			OMCmdSequences.Classic.ILeoCommands comm = this.Commands as OMCmdSequences.Classic.ILeoCommands;
			if (comm == null)
				return;
			comm.ClearScreen();
			string msg = "Your device is not supported.";
			comm.PrintText(msg);
		}
	}
}
