using System;
using System.Runtime.InteropServices;
using GALVONIA.WelraNor.ProtocolLayer;
using GALVONIA.WelraNor.Serialization;
using GALVONIA.WelraNor.Utils;

namespace GALVONIA.WelraNor.OMCmdSequences.Classic.Legic
{
    [StructLayout(LayoutKind.Sequential)]
	internal struct CRCFlagsPrime
	{
		private byte _crcFlagsPrime;

		/// <summary>
		/// Gets or Sets the all flags as byte.
		/// </summary>
		public int AsValue
		{
			get
			{
				return _crcFlagsPrime;
			}
			set
			{
				// Only the two flag bits are allowed, so values run from 0 to 3.
				if (value > 3 || value < 0)
					throw new ArgumentOutOfRangeException("CRCFlagsPrime.AsValue: Parameter value is out of range. Valid values are 0-3.");

				_crcFlagsPrime = (byte)value;
			}
		}

		/// <summary>
		/// Gets or Sets the flag if command WRP/WRC/RD should be included into the BCC CRC calculation.
		/// </summary>
		public bool Include_WRP_WRC_RD
		{
			get
			{
				return (0x02 & _crcFlagsPrime) > 0;
			}
			set
			{
				if (value)
					_crcFlagsPrime |= 0x02;
				else
					_crcFlagsPrime &= 253;
			}
		}

		/// <summary>
		/// Gets or Sets the flag if Stamp should be included into the CRC calculation.
		/// </summary>
		public bool IncludeStamp
		{
			get
			{
				return (0x01 & _crcFlagsPrime) > 0;
			}
			set
			{
				if (value)
					_crcFlagsPrime |= 0x01;
				else
					_crcFlagsPrime &= 254;
			}
		}
	}
}
