/*
 * Base for states of IMax devices: hides the base Device and Commands with versions cast to IMax
 * and IMaxCommands, which return null, asserted only in debug builds, when the device or its
 * commands are of another kind.
 */
using GALVONIA.WelraNor.Utils;
using GALVONIA.WelraNor.Devices;
using GALVONIA.WelraNor.OMCmdSequences;
using GALVONIA.WelraNor.OMCmdSequences.Classic;
using GALVONIA.WelraNor.Devices.Classic;

namespace GALVONIA.WelraNor.FunctionLayer.OMStateMachine
{
	internal abstract class MaxState: OMStateImpl
	{
		#region c'tors
		public MaxState()
		{
		}
#endregion

		#region from OMStateImpl
		protected new IMax Device
		{
			get
			{
				IMax device = base.Device as IMax;
				System.Diagnostics.Debug.Assert(device != null);
				return device;
			}
		}

		protected new IMaxCommands Commands
		{
			get
			{
				IMaxCommands commands = base.Commands as IMaxCommands;
				System.Diagnostics.Debug.Assert(commands != null);
				return commands;
			}
		}
#endregion
	}
}
