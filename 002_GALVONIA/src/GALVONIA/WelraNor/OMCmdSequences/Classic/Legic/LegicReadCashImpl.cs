using System;
using GALVONIA.WelraNor.ProtocolLayer;

namespace GALVONIA.WelraNor.OMCmdSequences.Classic.Legic
{
    /// <summary>
    /// Balance read command. The frame carries no value or operator bytes; it holds only the
    /// timeout and the search criteria.
    /// </summary>
    internal class LegicReadCashImpl : LegicCommandImpl, ILegicCommand
    {
		
        #region...properties - public
        #region read access
        #region ICommand
		/// <summary>
		/// Die ReadCash Methode ermöglicht den Zugriff auf das
		/// standardisierte Kommando CASH.
		/// </summary>
        public override byte[] RawData
		{
			get
			{
				if (_isDirty)
				{
					// ESC 0xB6 Kod BLEN TIO SL CLEN [CDATA] SI ST SCLEN [SCDATA]
					byte[] uid = SearchProperties.SearchUIDAsBytes;
					byte[] searchString = SearchProperties.SearchStringAsBytes;

					int index = 0;
					// 10 is the number of fixed bytes. Example: a 4-byte UID and a 2-byte search
					// string give 16 bytes, with a BLength of 12.
					const int staticLength = 10;
					int totalLength = staticLength + uid.Length + searchString.Length;
					byte[] data = new byte[totalLength];
					data[index++] = 0x1B; // ESC
					data[index++] = 0xB6; // LEGIC
					data[index++] = 4; // Kod
					data[index++] = (byte)(totalLength - 4); // BLength
					data[index++] = (byte)Timeout; // Timeout
					data[index++] = (byte)uid.Length; // CLEn
					if (uid.Length > 0)
					{
						Buffer.BlockCopy(uid, 0, data, index, uid.Length);
						index += uid.Length;
					}
					data[index++] = (byte)SearchProperties.SearchIndex; // SearchMode
					data[index++] = (byte)SearchProperties.SegmentType; // SegmentType
					// Stamp length is fixed at 7 here, and any StampLength in the search
					// properties is ignored.
					data[index++] = 0x07; // StampLength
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
		#region IReadCashCommand
		#endregion 
		#endregion
		#endregion


		public LegicReadCashImpl() : base() { }

    }

}
