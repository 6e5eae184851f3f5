/*
 * Builds LEGIC reader commands. The cash and data-read methods create command objects, fill in
 * their search properties, and hand each one to the wrapped CommandBuilder through CommandCreated
 * before returning it. ReadUIDs and SetCashOptions check their arguments, assemble a byte sequence
 * of 0x1B 0xB6, a sub-code, a length byte and the payload, and pass it to the wrapped builder's
 * SendSequence. Nothing but the wrapped builder is stored, so each call stands on its own.
 */
using System;
using GALVONIA.WelraNor;

namespace GALVONIA.WelraNor.OMCmdSequences.Classic.Legic
{
	internal class LegicCommandBuilder : ILegicCommands
	{
		/// <summary>
		/// Wrapped builder that receives every command and sequence made here; it is set once in
		/// the constructor.
		/// </summary>
		private CommandBuilder _baseCmdBuilder;

		public LegicCommandBuilder(CommandBuilder baseCmdBuilder)
		{
			_baseCmdBuilder = baseCmdBuilder;
		}

		#region ILegicCommands Members


		/// <summary>
		/// Forwards to the wrapped builder; each command object created by the methods below passes
		/// through here once before it is returned.
		/// </summary>
		public void CommandCreated(Utils.ICommand cmd)
		{
			_baseCmdBuilder.CommandCreated(cmd);
		}

		protected Utils.ICommand SendSequence(byte[] data)
		{
			return _baseCmdBuilder.SendSequence(data);
		}


		public ILegicCommand DevaluateCash(string searchUID, int index, int value)
		{
			ILegicCommand legicCmd = new LegicDeReValuateCashImpl(false, value);
			// SearchSegmentProperties is a struct, so this getter returns a copy. The copy is
			// changed and then written back through the setter, which also marks the command for a
			// rebuild of its bytes. Without the write-back the new UID would be lost.
			SearchSegmentProperties props = legicCmd.SearchProperties;
			props.SearchUID = searchUID;
			legicCmd.SearchProperties = props;
			CommandCreated(legicCmd);
			return legicCmd;
		}

		public ILegicCommand RevaluateCash(string searchUID, int index, int value)
		{
			ILegicCommand legicCmd = new LegicDeReValuateCashImpl(true, value);
			SearchSegmentProperties props = legicCmd.SearchProperties;
			props.SearchUID = searchUID;
			legicCmd.SearchProperties = props;
			CommandCreated(legicCmd);
			return legicCmd;
		}

		public ILegicCommand ReadCash(int index)
		{
			ILegicCommand legicCmd = new LegicReadCashImpl();
			SearchSegmentProperties props = legicCmd.SearchProperties;
			props.SearchIndex = index;
			legicCmd.SearchProperties = props;
			CommandCreated(legicCmd);
			return legicCmd;
		}

		/// <summary>
		/// The DataAddress and DataLength setters check their ranges (0-65535 and 1-200), so a bad
		/// value throws before the command reaches CommandCreated.
		/// </summary>
		public ILegicReadDataCommand ReadData(int dataAddress, int dataLength, int searchIndex, int stampLength)
		{
			ILegicReadDataCommand legicCmd = new LegicReadDataCommandImpl();
			legicCmd.DataAddress = dataAddress;
			legicCmd.DataLength = dataLength;
			SearchSegmentProperties props = legicCmd.SearchProperties;
			props.SearchIndex = searchIndex;
			props.StampLength = stampLength;
			legicCmd.SearchProperties = props;
			CommandCreated(legicCmd);
			return legicCmd;

		}

		public Utils.ICommand ReadUIDs(int timeout)
		{
			if (timeout > 60 || timeout < 0)
			{
				throw new ArgumentOutOfRangeException("LegicCommandBuilder.ReadUIDs: Parameter timeout is out of range. Valid values: 0 to 60");
			}
			// Only bit 7 (0x80) is added to the timeout; for example, timeout 10 is sent as 0x8A.
			return SendSequence(CreateReadUID(timeout | 0x80));
		}

		public Utils.ICommand ReadUIDs(int timeout, bool clearKeyActivationEnabled, bool enableCardReader)
		{
			if (timeout > 60 || timeout < 0)
			{
				throw new ArgumentOutOfRangeException("LegicCommandBuilder.ReadUIDs: Parameter timeout is out of range. Valid values: 0 to 60");
			}
			// Bit 6 follows clearKeyActivationEnabled and bit 7 follows enableCardReader. The
			// range check keeps the timeout below 0x40, so the flags never overlap it. Example:
			// timeout 30 (0x1E) with both flags true becomes 0x5E and then 0xDE.
			timeout = clearKeyActivationEnabled ? timeout | 0x40 : timeout & 0xbf;
			timeout = enableCardReader ? timeout | 0x80 : timeout & 0x7f;
			return SendSequence(CreateReadUID(timeout));

		}

		/// <summary>
		/// Five-byte sequence whose length byte of 1 counts only the trailing timeout byte; the
		/// cast keeps the low eight bits, which hold the timeout and both flag bits.
		/// </summary>
		private byte[] CreateReadUID(int timeout)
		{
			byte[] data = new byte[5]; 
			data[0] = 0x1B; // ESC
			data[1] = 0xB6; // LEGIC
			data[2] = 2; // READ_UID
			data[3] = 1; // Len
			data[4] = (byte)timeout; // Timeout
			return data;

		}

		public Utils.ICommand SetCashOptions(int timeout, int cashTimeout, int cashRetries, int sscApplication, int objectNumber, int currency)
		{
			if (timeout > 60 || timeout < 0)
			{
				throw new ArgumentOutOfRangeException("LegicCommandBuilder.SetCashOptions: Parameter timeout is out of range. Valid values: 0 to 60");
			}
			if (cashTimeout > 255 || cashTimeout < 0)
			{
				throw new ArgumentOutOfRangeException("LegicCommandBuilder.SetCashOptions: Parameter cashTimeout is out of range. Valid values: 0 to 255");
			}
			if (cashRetries > 255 || cashRetries < 0)
			{
				throw new ArgumentOutOfRangeException("LegicCommandBuilder.SetCashOptions: Parameter cashRetries is out of range. Valid values: 0 to 255");
			}
			if (sscApplication > 255 || sscApplication < 0)
			{
				throw new ArgumentOutOfRangeException("LegicCommandBuilder.SetCashOptions: Parameter sscApplication is out of range. Valid values: 0 to 255");
			}
			if (objectNumber > 0xffff || objectNumber < 0)
			{
				throw new ArgumentOutOfRangeException("LegicCommandBuilder.SetCashOptions: Parameter objectNumber is out of range. Valid values: 0 to 65535");
			}
			if (currency > 0xffff || currency < 0)
			{
				throw new ArgumentOutOfRangeException("LegicCommandBuilder.SetCashOptions: Parameter currency is out of range. Valid values: 0 to 65535");
			}
			// Twelve bytes: four header bytes, then the eight payload bytes announced by the
			// length byte. The two 16-bit values are sent high byte first, so objectNumber 0x1234
			// becomes 0x12, 0x34.
			byte[] data = new byte[12]; 
			data[0] = 0x1B; // ESC
			data[1] = 0xB6; // LEGIC
			data[2] = 6;
			data[3] = 8; // Len
			data[4] = (byte)timeout; // Timeout
			data[5] = (byte)cashTimeout;
			data[6] = (byte)cashRetries;
			data[7] = (byte)sscApplication;
			data[8] = (byte)((0xFF00 & objectNumber) >> 8);
			data[9] = (byte)(0xFF & objectNumber);
			data[10] = (byte)((0xFF00 & currency) >> 8);
			data[11] = (byte)(0xFF & currency);
			return SendSequence(data);
		}



		#endregion
	}
}
