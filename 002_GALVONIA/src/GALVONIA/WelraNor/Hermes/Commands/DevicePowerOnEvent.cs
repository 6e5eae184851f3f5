/*
 * Parses a device power-on event from a command block and builds the reply that starts a session.
 * DeviceEVENTPowerOnFactory checks the block, picks a subclass by the device type byte and calls
 * its Parse. Parse checks the block again and keeps it. The properties read fields straight from
 * the stored CommandData, so Parse must run before any of them. Only the SOL device type is
 * handled; any other type throws InvalidOperationException.
 */
using System;
using System.Collections.Generic;
using GALVONIA.WelraNor.Hermes;

namespace GALVONIA.WelraNor.Hermes.Commands
{
	class DeviceEVENTPowerOnFactory
	{
		/// <summary>
		/// Holds the reason the last IsPowerOnEvent check failed. It is static, so all callers
		/// share it, and BuildPWOnData uses it as the exception message.
		/// </summary>
		private static string _lastIsPowerOnEventError;

		public static DeviceEVENTPowerOn BuildPWOnData(ICommandBlock cmdBlock)
		{
			if (!IsPowerOnEvent(cmdBlock))
				throw new InvalidOperationException(_lastIsPowerOnEventError);

			DeviceEVENTPowerOn ons = null;
			switch ((HermesDeviceType)cmdBlock.CommandData[1])
			{
				case HermesDeviceType.SOL:
					ons = new DeviceEVENTSolPowerOn();
					break;

				default:
					throw new InvalidOperationException("The device type 0x" + cmdBlock.CommandData[1].ToString("X02") + " is not supported.");
			}

			if (ons != null)
				ons.Parse(cmdBlock);
			return ons;
		}

		private static bool IsPowerOnEvent(ICommandBlock cmdBlock)
		{
			if (cmdBlock.Service != HermesService.DEVICE)
			{
				_lastIsPowerOnEventError = "Only a device command block can transport power on information.";
				return false;
			}
			if (cmdBlock.ID != 0)
			{
				_lastIsPowerOnEventError = "Only service commands (ID = 0) of a device service can transport power on information.";
				return false;
			}
			if (cmdBlock.CommandData.Count < 16)
			{
				_lastIsPowerOnEventError = "Power on event data contains less than 24 bytes.";
				return false;
			}
			if (cmdBlock.CommandData[0] != 0x01)
			{
				_lastIsPowerOnEventError = "The device sevice command does not represent a PowerOn event. must=0x01, is=0x" + cmdBlock.CommandData[0].ToString("X02");
				return false;
			}

			return true;
		}
	}

	class DeviceEVENTPowerOn
	{
		protected ICommandBlock _cmdBlock;

		public DeviceEVENTPowerOn()
		{
		}

		/// <summary>
		/// Repeats the factory's checks, so an instance created directly also rejects blocks that
		/// are not power-on events. The block is kept only when every check passes.
		/// </summary>
		public virtual void Parse(ICommandBlock cmdBlock)
		{
			if (cmdBlock.Service != HermesService.DEVICE)
				throw new InvalidOperationException("Only a device command block can transport power on information.");

			if (cmdBlock.ID != 0)
				throw new InvalidOperationException("Only service commands (ID = 0) of a device service can transport power on information.");

			if (cmdBlock.CommandData.Count < 16)
				throw new InvalidOperationException("Power on event data contains less than 24 bytes.");

			if (cmdBlock.CommandData[0] != 0x01)
				throw new InvalidOperationException("The device sevice command does not represent a PowerOn event. must=0x01, is=0x" + cmdBlock.CommandData[0].ToString("X02"));

			_cmdBlock = cmdBlock;
		}

		public HermesDeviceType DeviceType
		{
			get { return (HermesDeviceType)_cmdBlock.CommandData[1]; }
		}

		public Version Version
		{
			get
			{
				DataPackageView data = _cmdBlock.CommandData;
				// Bytes 2 to 5 give the major, minor, build and revision numbers, in that order.
				return new Version(data[2], data[3], data[4], data[5]);
			}
		}
	}

	class DeviceEVENTSolPowerOn : DeviceEVENTPowerOn
	{
		public DeviceEVENTSolPowerOn()
		{
		}

		public override void Parse(ICommandBlock cmdBlock)
		{
			base.Parse(cmdBlock);
			if (DeviceType != HermesDeviceType.SOL)
				throw new InvalidOperationException("Only the hermes device type Sol is supported");
		}

		#region Properties

		public IList<byte> Data
		{
			get { return _cmdBlock.CommandData; }
		}

		/// <summary>
		/// After the version, byte 6 is the connection type. Four-byte values follow, each read
		/// with CommandBlock.GetUInt: session ID at 7, resource checksum at 11, data checksum at 15
		/// and hardware options at 19.
		/// </summary>
		public Int32 SessionID
		{
			get
			{
				return (Int32)CommandBlock.GetUInt(_cmdBlock.CommandData, 7);
			}
		}
		
		public Int32 ResourceChecksum
		{
			get
			{
				return (Int32)CommandBlock.GetUInt(_cmdBlock.CommandData, 11);
			}
		}

		public Int32 DataChecksum
		{
			get
			{
				return (Int32)CommandBlock.GetUInt(_cmdBlock.CommandData, 15);
			}
		}

		public HermesManager.ConnectionType ConnectionType
		{
			get{ return (HermesManager.ConnectionType)_cmdBlock.CommandData[6];}
		}

		public WelraNor.Devices.Hermes.SolDevice.HardwareOptions HardwareOptions
		{
			get{ return (WelraNor.Devices.Hermes.SolDevice.HardwareOptions)CommandBlock.GetUInt(_cmdBlock.CommandData, 19);} 
		}

		/// <summary>
		/// Creates with the Data of this DeviceEventPowerOn-Object a byte-Sequence that starts a session.
		/// </summary>
		/// <returns></returns>
		public IList<byte> BuildStartSessionCommand()
		{
			// The reply is the byte 0x01, then this event's session ID, then a seconds count, each
			// 32-bit value appended with CommandBlock.AddUInt32. The capacity of 5 is only the
			// list's starting size.
			List<byte> startSession = new List<byte>(5);
			startSession.Add(0x01);
			CommandBlock.AddUInt32((UInt32)this.SessionID, startSession);
			DateTime utc_1970 = new DateTime(1970, 1, 1);
			// Seconds from utc_1970 to the local DateTime.Now, with the fraction dropped by the
			// UInt32 cast.
			CommandBlock.AddUInt32((UInt32)(DateTime.Now - utc_1970).TotalSeconds, startSession);
			return startSession;
		}

		#endregion
	}
}
