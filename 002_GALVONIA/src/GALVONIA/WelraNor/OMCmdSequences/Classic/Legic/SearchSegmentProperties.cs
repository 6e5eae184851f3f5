/*
 * Value type describing how a LEGIC segment is looked up: search index, optional UID bytes,
 * optional search-string bytes, stamp length and segment type. The command classes read
 * SearchUIDAsBytes and SearchStringAsBytes when they build their raw bytes, so a missing UID or
 * search string comes back as an empty array and is sent as a zero length byte. Being a struct, it
 * is copied on every assignment and property read, so a change reaches a command only when the
 * whole value is assigned back.
 */
using System; 
using GALVONIA.Text;

namespace GALVONIA.WelraNor.OMCmdSequences.Classic.Legic
{
	/// <summary>
	/// The properties how to search a segment on a legc card. The properties are specified at the
	/// read or write command and define the appliacation specific properties.
    /// see LEGIC Interface C documentation, page 13
	/// </summary>
	struct SearchSegmentProperties 
	{
		#region fields...
		#region properties - backing stores... 
		private int _searchIndex;
		private byte[] _searchUIDAsBytes;
		private byte[] _searchStringAsByteAr;
		private int _stampLength;
		private LegicSegment _legicSegmentType;
		#endregion
		#endregion
		
        #region construction...
		/// <summary>
		/// Initialisiert ein Objekt der Klasse SearchSegmentProperties.
		/// </summary>
		public SearchSegmentProperties(LegicSegment legicSegmentType)
		{
			_legicSegmentType = legicSegmentType;
			// The constructor starts the index at 1, the lowest value SearchIndex accepts;
			// default(SearchSegmentProperties) instead leaves it at 0 and both arrays null.
			_searchIndex = 1;
			_searchStringAsByteAr = null;
			_searchUIDAsBytes = null;
			_stampLength = 0;
		}
		#endregion
        #region...properties
		#region public...
        #region read/write...
		/// <summary>
		/// Only 1 to 127 is accepted; the command classes later write the value into a single byte.
		/// </summary>
		public int SearchIndex
		{
			get { return _searchIndex; }
			set 
            {
				if (value > 0 && value <= 127)
					_searchIndex = value;
				else
					throw new ArgumentOutOfRangeException("SearchSegmentProperties.SearchIndex: Parameter is out of range. Valid values are 1-127.");

            }
		}

		/// <summary>
		/// Gets or sets BC SI BC Serach_String
		/// </summary>
        public string SearchString
        {
            get 
			{
				string searchString = "";
				if (_searchStringAsByteAr != null)
				{
					if (_searchStringAsByteAr.Length > 0)
						searchString = GALVONIA.Text.Convert.ToAsciiHex(_searchStringAsByteAr);
				}
                return searchString;
            }
            // Parses space-separated hexadecimal tokens, one byte each, so "0A FF" gives 0x0A,
            // 0xFF. At most 14 tokens are allowed, and a token that is not valid hex makes
            // System.Convert.ToByte throw.
            set 
			{
				if (value != null)
				{
					string[] bytesStringAr = value.Split(new char[] { ' ' });
					if (bytesStringAr.Length <= 14)
					{
						_searchStringAsByteAr = new byte[bytesStringAr.Length];
						for (int i = 0; i < bytesStringAr.Length; i++)
							_searchStringAsByteAr[i] = System.Convert.ToByte(bytesStringAr[i], 16);
					}
					else
						throw new ArgumentOutOfRangeException("SearchSegmentProperties.SearchString: Parameter SearchString.Length is out of range.");
				}
				else
					throw new ArgumentNullException("SearchSegmentProperties.SearchString: SearchString must not be null");
				
            }
        }

		/// <summary>
		/// Gets or sets BC SI BC Serach_String
		/// </summary>
		public byte[] SearchStringAsBytes
		{
			get
			{

				if (_searchStringAsByteAr != null)
					return _searchStringAsByteAr;
				else
					return new byte[0];
			}
			// Stores the given array reference itself, up to 12 bytes. Null is rejected, so
			// clearing the search string means assigning an empty array.
			set 
			{
				if (value != null)
				{
					if (value.Length <= 12)
						_searchStringAsByteAr = value;
					else
						throw new ArgumentOutOfRangeException("SearchSegmentProperties.SearchStringAsBytes: Parameter SearchStringAsBytes.Length is out of range. A searchstring can consist of up to 12 bytes.");
				}
				else
					throw new ArgumentNullException("SearchSegmentProperties.SearchStringAsBytes: SearchStringAsBytes value must not be null");
			
			}
		}

        public string SearchUID
        {
            get 
			{
				string uidString = "";
				if (_searchUIDAsBytes != null)
				{
					if (_searchUIDAsBytes.Length > 0)
						uidString = GALVONIA.Text.Convert.ToAsciiHex(_searchUIDAsBytes);
				}
                return uidString;
            }
            // Same hex-token parsing as SearchString, limited to 10 tokens to match the 10-byte
            // limit of SearchUIDAsBytes.
            set 
			{
				if (value != null)
				{
					string[] bytesStringAr = value.Split(new char[] { ' ' });
					if (bytesStringAr.Length <= 10)
					{
						_searchUIDAsBytes = new byte[bytesStringAr.Length];
						for (int i = 0; i < bytesStringAr.Length; i++)
							_searchUIDAsBytes[i] = System.Convert.ToByte(bytesStringAr[i], 16);
					}
					else
						throw new ArgumentOutOfRangeException("SearchSegmentProperties.SearchUID: Parameter SearchUID.Length is out of range.");
				}
				else
					throw new ArgumentNullException("SearchSegmentProperties.SearchUID: SearchUID must not be null");
				
            }
        }

		public byte[] SearchUIDAsBytes
		{
			get
			{

				if (_searchUIDAsBytes != null)
					return _searchUIDAsBytes;
				else
					return new byte[0];
			}
			// Keeps the caller's array rather than a copy, so later changes to that array are seen
			// through this property.
			set 
			{
				if (value != null)
				{
					if (value.Length <= 10)
						_searchUIDAsBytes = value;
					else
						throw new ArgumentOutOfRangeException("SearchSegmentProperties.SearchUIDAsBytes: Parameter SearchUIDAsBytes.Length is out of range. A UID can consist of up to 10 bytes.");
				}
				else
					throw new ArgumentNullException("SearchSegmentProperties.SearchUIDAsBytes: SearchUIDAsBytes value must not be null");
			
			}
		}

		public LegicSegment SegmentType
		{
			get { return _legicSegmentType; }
			// No check is made here; the value is cast to a byte when the commands build their
			// data.
			set { _legicSegmentType = value; }
		}

		public int StampLength 
		{
			get { return _stampLength; }
			set 
            {
				// Limited to 0-255, one byte on the wire. LegicReadDataCommandImpl sends this
				// value, while the cash commands send a fixed 0x07 instead.
				if (value >= 0 && value <= 0xff)
					_stampLength = value;
				else
					throw new ArgumentOutOfRangeException("SearchSegmentProperties.StampLength: Parameter StampLength is out of range. Valid values 0-255.");
			}
		}
		#endregion
		#endregion
		#endregion
	}
}
