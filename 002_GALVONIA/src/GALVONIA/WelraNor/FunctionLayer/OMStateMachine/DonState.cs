/*
 * Base for states of IDon devices: hides the base Device and Commands with versions cast to IDon
 * and IDonCommands, which return null, asserted only in debug builds, when the device or its
 * commands are of another kind.
 */
using GALVONIA.WelraNor.Utils;
using GALVONIA.WelraNor.Devices;
using GALVONIA.WelraNor.OMCmdSequences;
using GALVONIA.WelraNor.OMCmdSequences.Classic;
using GALVONIA.WelraNor.Devices.Classic;

namespace GALVONIA.WelraNor.FunctionLayer.OMStateMachine
{
	internal abstract class DonState : OMStateImpl
	{
		#region c'tors
		public DonState() 
		{
		}
#endregion


		#region from OMStateImpl
		protected new IDon Device
		{
			get
			{
				IDon device = base.Device as IDon;
				System.Diagnostics.Debug.Assert(device != null);
				return device;
			}
		}

		protected new IDonCommands Commands
		{
			get
			{
				IDonCommands commands = base.Commands as IDonCommands;
				System.Diagnostics.Debug.Assert(commands != null);
				return commands;
			}
		}
#endregion
	}
}
