/*
 * Base for states of ILeo devices: hides the base Device and Commands with versions cast to ILeo
 * and ILeoCommands, which return null, asserted only in debug builds, when the device or its
 * commands are of another kind.
 */
using GALVONIA.WelraNor.Utils;
using GALVONIA.WelraNor.Devices;
using GALVONIA.WelraNor.OMCmdSequences;
using GALVONIA.WelraNor.OMCmdSequences.Classic;
using GALVONIA.WelraNor.Devices.Classic;

namespace GALVONIA.WelraNor.FunctionLayer.OMStateMachine
{
	internal abstract class LeoState : OMStateImpl
	{
		#region c'tors
		public LeoState()
		{
		}
#endregion

		#region from OMStateImpl
		protected new ILeo Device
		{
			get
			{
				ILeo device = base.Device as ILeo;
				System.Diagnostics.Debug.Assert(device != null);
				return device;
			}
		}

		protected new ILeoCommands Commands
		{
			get
			{
				ILeoCommands commands = base.Commands as ILeoCommands;
				System.Diagnostics.Debug.Assert(commands != null);
				return commands;
			}
		}
#endregion

	}
}
