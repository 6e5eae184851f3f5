/*
 * Encodes and decodes the ten-byte set-list-type command, which carries the list type, the flags
 * and three 16-bit parameters. CreateListCommandImpl exposes the live instance through its
 * ListType property.
 */
using System;

using GALVONIA.WelraNor.Serialization;
using GALVONIA.WelraNor.Utils;
using GALVONIA.WelraNor.ProtocolLayer;

namespace GALVONIA.WelraNor.OMCmdSequences.Classic.List
{
	class SetListTypeCommandImpl
		: CommandImpl
		, ISetListTypeCommand
	{
		#region Member-Decl
		ListFlags _flags;
		OMList _type;
		int _minParam;
		int _maxParam;
		int _defaultParam;
		#endregion

		public SetListTypeCommandImpl(OMList type, int minParam, int maxParam, int defaultParam)
		{
			_type = type;
			_minParam = minParam;
			_maxParam = maxParam;
			_defaultParam = defaultParam;
		}


		#region ISetListTypeCommand Members

		public ListFlags Flags
		{
			set { _flags = value; }
			get { return _flags; }
		}

		public OMList Type
		{
			set { _type = value; }
			get { return _type; }
		}

		public int MaxParam
		{
			set { 
				_maxParam = value;
			}
			get { return _maxParam; }
		}

		public int MinParam
		{
			set { 
				_minParam = value;
			}
			get { return _minParam; }
		}

		public int DefaultParam
		{
			set { 
				_defaultParam = value;
			}
			get { return _defaultParam; }
		}

		#endregion

		#region ICommand Members

		public byte[] RawData
		{
			get {
				byte[] cmd = new byte[10];
				cmd[0] = 0x1B;
				cmd[1] = 0xA1;
				cmd[2] = (byte)_type;
				// Only the high byte of the flags is sent, and it holds every ListFlags bit;
				// AlwaysShowOK (0x1000) becomes 0x10.
				cmd[3] = (byte)( ( _flags.AsValue & 0xFF00 ) >> 8 );
				// Parameters go low byte first: a minParam of 300 (0x012C) gives 0x2C, then 0x01.
				// Only the low 16 bits are kept.
				cmd[4] = (byte)( ( _minParam & 0x00FF ) );
				cmd[5] = (byte)( ( _minParam & 0xFF00 ) >> 8 );

				cmd[6] = (byte)( ( _maxParam & 0x00FF ) );
				cmd[7] = (byte)( ( _maxParam & 0xFF00 ) >> 8 );

				cmd[8] = (byte)( ( _defaultParam & 0x00FF ) );
				cmd[9] = (byte)( ( _defaultParam & 0xFF00 ) >> 8 );
				return cmd;
			}
			set {
				if ( value.Length != 10 )
					throw new ArgumentOutOfRangeException("SetListType commands have exactly 7 bytes!");

				// The setter reads bytes 2 and 3 as type then flags, the same order the getter
				// writes.
				_type = (OMList)value[2];
				// The low flag byte decodes as zero, because only the high byte travels.
				_flags.AsValue = value[3] << 8;

				// Decoded parameters lie in 0 to 65535, so a -1 written by the getter reads back
				// as 65535.
				_minParam = value[4];
				_minParam += value[5] << 8;

				_maxParam = value[6] ;
				_maxParam += value[7] << 8;

				_defaultParam = value[8] ;
				_defaultParam += value[9] << 8;
			}
		}

		public int RawDataLength
		{
			get { return 10; }
		}

		#endregion
	}
}
