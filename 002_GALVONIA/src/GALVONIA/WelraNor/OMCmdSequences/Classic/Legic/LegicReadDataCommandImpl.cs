using System;
using GALVONIA.WelraNor.ProtocolLayer;

namespace GALVONIA.WelraNor.OMCmdSequences.Classic.Legic
{
	/// <summary>
	/// Data read command. The constructor gives it ANY-segment search properties, so
	/// SearchProperties is never a default struct.
	/// </summary>
	class LegicReadDataCommandImpl : LegicCommandImpl, ILegicReadDataCommand
	{
		#region..fields
		#region properties - backing stores 
		private CRCFlagsPrime _crcFlagsPrime;
		private LegicCRC _legicCRCType = LegicCRC.NONE;
		private int _crcAddress = 0;
		private int _dataAddress = 0;
		/// <summary>
		/// Starts at 1 because 0 is outside the 1 to 200 range the setter accepts.
		/// </summary>
		private int _dataLength = 1;
		#endregion
		#endregion

		public LegicReadDataCommandImpl()
		{
			_crcFlagsPrime = new CRCFlagsPrime();
			this.SearchProperties = new SearchSegmentProperties(LegicSegment.ANY);
		}

		#region ILegicReadDataCommand Members
		/// <summary>
		/// Gets or sets the CRCAddress backing store.
		/// </summary>
		public int CRCAddress
		{
			get { return _crcAddress; }
			set 
			{
				_isDirty = true;
				if (value >= 0 && value <= 0xffff)
					_crcAddress = value;
				else
					throw new ArgumentOutOfRangeException("LegicReadDataCommandImpl.CRCAddress: Parameter is out of range. Valid values are 0-65535.");

			}
		}

		/// <summary>
		/// Gets or sets the CRCFlagsPrime backing store.
		/// </summary>
		public CRCFlagsPrime CRCFlagsPrime
		{
			get { return _crcFlagsPrime; }
			set 
			{
				_isDirty = true;
				_crcFlagsPrime = value; 
			}
		}

		/// <summary>
		/// Gets or sets the LegicCRCType backing store.
		/// </summary>
		public LegicCRC CRCType
		{
			get { return _legicCRCType; }
			set 
			{ 
				_isDirty = true;
				_legicCRCType = value; 
			}
		}

		/// <summary>
		/// Gets or sets the DataAddress backing store.
		/// </summary>
		public int DataAddress
		{
			get { return _dataAddress; }
			set 
			{
				_isDirty = true;
				if (value >= 0 && value <= 0xffff)
					_dataAddress = value; 
				else
					throw new ArgumentOutOfRangeException("LegicReadDataCommandImpl.DataAddress: Parameter is out of range. Valid values are 0-65535.");

			}
		}

		/// <summary>
		/// Gets or sets the DataLength backing store.
		/// </summary>
		public int DataLength
		{
			get { return _dataLength; }
			set 
			{
				_isDirty = true;
				if (value > 0 && value <= 200)
					_dataLength = value; 
				else
					throw new ArgumentOutOfRangeException("LegicReadDataCommandImpl.DataLength: Parameter is out of range. Valid values are 1-200.");
			}
		}

		#endregion

		#region PaymentCommand implementation...
		public override byte[] RawData
		{
			get
			{
				if (_isDirty)
				{
					// ESC 0xB6 KOD BLEN TIO CrcTyp CrcFlags CAH CAL ADL DAH DAL DL CL CDATA SI ST SCL SCDATA

					byte[] uid = this.SearchProperties.SearchUIDAsBytes;
					byte[] searchString = this.SearchProperties.SearchStringAsBytes;

					int index = 0;
					// 17 is the number of fixed bytes, covering the CRC fields, the addresses and
					// the length. The UID and search string are added on top.
					int staticLength = 17;
					int totalLength = staticLength + uid.Length + searchString.Length;
					byte[] data = new byte[totalLength];
					data[index++] = 0x1B; // ESC
					data[index++] = 0xB6; // LEGIC
					data[index++] = 3; // Kod
					data[index++] = (byte)(totalLength - 4); // BLength
					data[index++] = (byte)this.Timeout; // Timeout
					data[index++] = (byte)this.CRCType; // CRCType
					data[index++] = (byte)this.CRCFlagsPrime.AsValue; // CRCFlagsPrime
					// The CRC address and data address are written high byte first. Example:
					// 0x0102 becomes 0x01, 0x02.
					data[index++] = (byte)((this.CRCAddress & 0xff00) >> 8); // CA
					data[index++] = (byte)(this.CRCAddress & 0xff); // CA
					data[index++] = (byte)((this._dataAddress & 0xff00) >> 8); // DataAddress
					data[index++] = (byte)(this._dataAddress & 0xff); // DataAddress
					data[index++] = (byte)this.DataLength;
					data[index++] = (byte)uid.Length; // CLen
					if (uid.Length > 0)
					{
						Buffer.BlockCopy(uid, 0, data, index, uid.Length);
						index += uid.Length;
					}
					data[index++] = (byte)this.SearchProperties.SearchIndex; // SearchMode
					data[index++] = (byte)this.SearchProperties.SegmentType; // SegmentType
					// Unlike the cash commands, this one takes the stamp length from the search
					// properties.
					data[index++] = (byte)this.SearchProperties.StampLength; // StampLength
					data[index++] = (byte)searchString.Length; // BC
					if (searchString.Length > 0)
						Buffer.BlockCopy(searchString, 0, data, index, searchString.Length);
				
					RawData = data;
					_isDirty = false;
				}

				return base.RawData;
			}
		}
		#endregion
	}
}
