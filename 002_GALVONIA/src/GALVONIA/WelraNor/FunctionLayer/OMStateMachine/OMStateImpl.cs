/*
 * Base for OM device states: a GenericState holding a target device, reading its state table and
 * data table from the context's Tag, which must be an IDeviceDataRepository, and exposing the
 * device's command set. Incoming telegrams enter through ProcessReceivedTelegram. States and Data
 * work only between Enter and Leave, while Context is set.
 */
using System;
using System.Collections.Generic;

using NLog;

using GALVONIA.State.GenericStateMachine;
using GALVONIA.WelraNor.Devices;
using GALVONIA.WelraNor.OMCmdSequences;
using GALVONIA.WelraNor.Utils;
using GALVONIA.WelraNor.Devices.Classic;

namespace GALVONIA.WelraNor.FunctionLayer.OMStateMachine
{
	internal abstract class OMStateImpl : GenericState, IOMState
	{
		private IClassicDevice _targetDevice;

		private static Logger _logger = LogManager.GetLogger("GALVONIA.WelraNor.FunctionLayer.OMStateMachine.OMStateImpl");

		#region c'tors
		public OMStateImpl()
		{
			_logger.Debug("OMStateImpl.OMStateImpl");
		}
#endregion

		#region Properties
		protected IDictionary<string, IOMState> States
		{
			get
			{
				// A null Tag also fails here, because the as cast gives null for it.
				IDeviceDataRepository repos = Context.Tag as IDeviceDataRepository;
				if (repos == null)
					throw new System.Exception("The states context data is not of type IDeviceDataRepository.");

				if (repos.States == null)
					throw new System.Exception(string.Format("The states collection of the context does not have the correct type (IDictionary<string, {0}>).",typeof(IOMState).Name));

				return repos.States;
			}
		}

		protected IDictionary<string, object> Data
		{
			get
			{
				IDeviceDataRepository repos = Context.Tag as IDeviceDataRepository;
				if (repos == null)
					throw new System.Exception("The context data is not of type IDeviceDataRepository.");

				if (repos.Data == null)
					throw new System.Exception("The data collection of the context does not have the correct type (IDictionary<string, object>).");

				return repos.Data;
			}
		}

		public IClassicDevice Device
		{
			get
			{
				_logger.Debug("OMStateImpl.Device get");
				System.Diagnostics.Debug.Assert(_targetDevice != null);
				return _targetDevice;
			}
			set
			{
				_logger.Debug("OMStateImpl.Device set");
				_targetDevice = value;
			}
		}

		/// <summary>
		/// Read from the device on each access, so it follows a Device that has been replaced.
		/// </summary>
		internal OMCmdSequences.ICommands Commands
		{
			get
			{
				_logger.Debug("OMStateImpl.Commands get");
				System.Diagnostics.Debug.Assert(_targetDevice != null);
				return _targetDevice.Commands;
			}
		}
#endregion

#region IOMState Members
		public void ProcessReceivedTelegram(ITelegram tele)
		{
			_logger.Debug("OMStateImpl.ProcessReceivedTelegram");
			// Only type-0 telegrams are forwarded, and only when a derived state has subscribed;
			// all others are dropped here.
			if (tele is ITelegramType0 && ReceivedTelegramType0 != null)
			{
				ReceivedTelegramType0EventArgs e = new ReceivedTelegramType0EventArgs((ITelegramType0)tele);
				ReceivedTelegramType0(this, e);
			}
		}

		protected event ReceivedTelegramType0EventHandler ReceivedTelegramType0;
#endregion
	}
}
