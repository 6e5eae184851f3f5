using System;
using System.Collections.Generic;
using GALVONIA.WelraNor.ProtocolLayer;
using GALVONIA.WelraNor.Utils;
using GALVONIA.WelraNor.Serialization;
using GALVONIA.WelraNor;

/*
 * LIST = OpList {OpList};
 * OpList = ESC Kod BLen TIO [CL CDATA] [SI BC SDATA] LOP;
 
 * Remarks:
 * BLen = Length of the bytes following from TIO bis LOP plus 1.
 * SI = SearchIndex, BC = SearchStrings Length, SDATA = SearchString.
 * 
 * Sonder bei OLA (Operation List Extended). In diesem Fall wird StartCommand SC und FinalOperation LX definiert und folgendes Format wird verwendet:
 * 
 * OEX  = SC LIST LX;   
 * einzige Ausnahme: 250 0 statt 250 250 im Datenstrom wenn reines 250 wegen EscapeZeichen gesendet werden soll.
 * Beispiel: LIx = 250 4 0 250 1 8 200: SC LIST LX
 */
namespace GALVONIA.WelraNor.OMCmdSequences.Classic.List
{
	/// <summary>
	/// Command in the extended list format. Every byte 250 in the base data is followed by a 0, so
	/// the receiver does not read it as an escape.
	/// </summary>
	internal class CommandExImpl : CommandImpl
	{
		#region fields...
		#region...privates
		private byte[] _cachedBaseData;
		#endregion
		#endregion

		#region public methods...
		#region...static
		/// <summary>
		/// Example: input 01 FA 02 becomes 01 FA 00 02. FA is 250.
		/// </summary>
		public static byte[] BuildExRawData(byte[] normalRawData)
		{
			byte[] exRawData = new byte[BuildExRawDataLength(normalRawData)];
			byte[] normal = normalRawData;
			int restIndex = 0;
			for (int i = 0; i < normal.Length; i++)
			{
				exRawData[restIndex++] = normal[i];
				if (normal[i] == 250)
					exRawData[restIndex++] = 0;
			}

			return exRawData;
		}

		/// <summary>
		/// Gives the input length plus one for each byte 250, so the array built above is exactly
		/// the right size.
		/// </summary>
		public static int BuildExRawDataLength(byte[] normalRawData)
		{
			int length = 0;
			for (int i = 0; i < normalRawData.Length; i++)
			{
				if (normalRawData[i] == 250)
					length++;
				length++;
			}
			return length;
		}
		#endregion
		#region...non-static
		#endregion
		#endregion

        #region properties...
		#region public...
		#region read/write...
		public byte[] RawData 
		{
			get 
			{ 
				byte[] data = new byte[RawDataLength];
				// Uses the data cached by RawDataLength, so that property has to be read first.
				// Otherwise the cache may be null or out of date.
				return BuildExRawData(_cachedBaseData);
			}
			set 
			{
				throw new Exception("Not yet implemented"); 
			}
		}
		#endregion
		#region read access...
		public int RawDataLength
		{
			get 
			{
				// Refreshes the cache that the RawData getter reads.
				_cachedBaseData = base.RawData;
				return BuildExRawDataLength(_cachedBaseData); 
			}
		}
		#endregion
		#region write access...
		#endregion
		#endregion
		#endregion
	}
}
