/*
 * Encodes and decodes the six-byte command that opens a list file: ESC, a mode byte chosen by
 * IsDynamic, and four ASCII file-name bytes.
 */
using System;

using GALVONIA.WelraNor.Serialization;
using GALVONIA.WelraNor.Utils;
using GALVONIA.WelraNor.ProtocolLayer;

namespace GALVONIA.WelraNor.OMCmdSequences.Classic.List
{
	class ListFileOpenCommandImpl
		: CommandImpl
		, IListFileOpenCommand
	{
		bool _bIsDynamic;
		string _fileName;

		public ListFileOpenCommandImpl(bool bDynamic, string fileName)
		{
			_bIsDynamic = bDynamic;
			_fileName = fileName;
		}

		#region IListFileOpenCommand Members

		public bool IsDynamic
		{
			get { return _bIsDynamic; }
			set { _bIsDynamic = value; }
		}

		public string FileName
		{
			get { return _fileName; }
			set { _fileName = value; }
		}
		#endregion

		#region ICommand Members

		public byte[] RawData
		{
			get {
				byte[] cmd = new byte[6];
				cmd[0] = 0x1B;
				if ( IsDynamic )
					cmd[1] = 0x8D;
				else
					cmd[1] = 0x85;
				// FileName must give at least four ASCII bytes or BlockCopy throws; only the first
				// four are sent.
				Buffer.BlockCopy( System.Text.Encoding.ASCII.GetBytes(FileName), 0, cmd, 2, 4 );
				return cmd;
			}
			set {
				if ( value.Length != 6 )
					throw new ArgumentOutOfRangeException("A listfile open command has always exactly 6 bytes!");
				if ( value[0] != 0x1B )
					throw new ArgumentException("Only ESC-Sequences are allowed!");

				// Either 0x8D or 0xBC decodes as dynamic. The getter only writes 0x8D, so a 0xBC
				// input re-encodes as 0x8D.
				if ( value[1] == 0x8D || value[1] == 0xBC )
					IsDynamic = true;
				else
					IsDynamic = false;

				FileName = System.Text.Encoding.ASCII.GetString(value, 2, 4);
			}
		}

		public int RawDataLength
		{
			get { return 6; }
		}
		#endregion
	}
}
