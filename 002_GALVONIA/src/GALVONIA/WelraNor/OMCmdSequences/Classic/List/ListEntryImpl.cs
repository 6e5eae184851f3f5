/*
 * Holds one list entry's text and its optional links to another list file or a macro, and
 * serializes them into the entry's byte form. The text is encoded with the parent list's encoding,
 * so List must be set before RawData or RawDataLength is read. Setting LinkedListFileName or
 * LinkedMacroNumber also sets or clears the matching linked flag, and those flags decide which
 * optional fields are emitted.
 */
using System;
using System.Text;

using GALVONIA.WelraNor.Serialization;
using GALVONIA.WelraNor.Utils;

namespace GALVONIA.WelraNor.OMCmdSequences.Classic.List
{
	class ListEntryImpl
		: IListEntry
	{
		#region Member-Decl

		OMListEntry _entryType = OMListEntry.STANDARD;

		ListEntryFlags _flags;

		int _defaultParam;
		int _maxParam;
		int _minParam;

		string _text;
		bool _isListLinked;
		string _linkedFileName;
		/// <summary>
		/// Stays -1 until a macro number is set; IsMacroLinked, not this value, decides whether a
		/// macro byte is written.
		/// </summary>
		int _linkedMacroNumber = -1;
		bool _isMacroLinked;
		IOMList _parentList = null;

		#endregion

		public byte[] RawData
		{
			get { 
				Encoding textEncoding = List.TextEncoding;
				byte[] cmd = new byte [RawDataLength];

				// Example: text "Go" linked to list "ABCD" gives
				// 'G','o',0x03,0x04,'A','B','C','D',0x0D, nine bytes, matching RawDataLength
				// 2+1+2+4.
				int offset = Text.Length;
				Buffer.BlockCopy( textEncoding.GetBytes(Text), 0, cmd, 0, offset );


				if ( IsListLinked || IsMacroLinked ) {
					cmd[offset++] = 0x03;	// 0x03 == linked list / macro

					// Bit 0x02 marks a macro link and 0x04 a list link. Both can be set, giving
					// 0x06, and then the file name comes before the macro byte.
					byte flags = 0;
					if ( IsMacroLinked )
						flags |= 0x02;
					if ( IsListLinked )
						flags |= 0x04;
					
					cmd[offset++] = flags;
				}

				if ( IsListLinked ) {
					Buffer.BlockCopy( Encoding.ASCII.GetBytes(LinkedListFileName), 0, cmd, offset, 4 );
					offset += 4;
				}

				if ( IsMacroLinked )
					cmd[offset++] = (byte)(LinkedMacroNumber & 0xFF);

				// 0x0D == component termination
				cmd[offset++] = 0x0D;

				return cmd;
			}
			set {
				throw new Exception("Not yet implemented");
			}
		}

		public int RawDataLength
		{
			get {
				Encoding textEncoding = List.TextEncoding;

				int length = Text.Length+1;	// textCmd + Terminator
				
				if ( IsListLinked || IsMacroLinked )
					length += 2;			// 0x03 + Flags
				if ( IsListLinked )
					length += 4;			// 4 ascii chars

				if ( IsMacroLinked )
					length += 1;			// 1 byte

				return length;
			}
		}

		public string Text
		{
			set { _text = value; }
			get { return _text; }
		}

		public bool IsListLinked
		{
			set { _isListLinked = value; }
			get { return _isListLinked; }
		}

		public bool IsMacroLinked
		{
			set { 
				_isMacroLinked = value;
			}
			get { return _isMacroLinked; }
		}

		public string LinkedListFileName
		{
			set {
				// An empty name unlinks the entry. Any other value must be exactly four
				// characters, because RawData always copies four bytes.
				if ( value == ""  ) {
					_linkedFileName = "";
					IsListLinked = false;
				} else {
					if ( value.Length != 4 )
						throw new ArgumentOutOfRangeException("A filename must be exactly 4 characters long!");

					_linkedFileName = value;
					IsListLinked = true;
				}
			}
			get { return _linkedFileName; }
		}

		public int LinkedMacroNumber
		{
			set {
				// Zero unlinks the entry. Any other value must lie in 1 to 255, since only its low
				// byte is written.
				if ( value == 0 )
				{
					_linkedMacroNumber = 0;
					IsMacroLinked = false;
				} else {
					if ( value < 1 || value > 0xFF )
						throw new ArgumentOutOfRangeException("Macro number is outside the allowed range (1 to 190 or 1 to 255 - depending on the set sysmode)!");

					_linkedMacroNumber = value;
					IsMacroLinked = true;
				}
			}
			get { return _linkedMacroNumber; }
		}
		#region ICommand Members

		public IOMList List
		{
			get { 
				return _parentList; 
			}
			set {
				_parentList = value;
			}
		}

		#endregion

		#region ISetListTypeCommand Members

		/// <summary>
		/// This setter and the parameter, type and flag setters below store the value and then
		/// throw NotSupportedException. Their getters return the stored value.
		/// </summary>
		public int MaxParam
		{
			set { 
				_maxParam = value;
				throw new NotSupportedException();
			}
			get { return _maxParam; }
		}

		public int MinParam
		{
			set { 
				_minParam = value;
				throw new NotSupportedException();
			}
			get { return _minParam; }
		}

		public int DefaultParam
		{
			set { 
				_defaultParam = value;
				throw new NotSupportedException();
			}
			get { return _defaultParam; }
		}

		public OMListEntry Type
		{
			set { 
				_entryType = value;
				throw new NotSupportedException();
			}
			get { return _entryType; }
		}

		public ListEntryFlags Flags
		{
			set { 
				_flags = value;
				throw new NotSupportedException();
			}
			get { return _flags; }
		}

		#endregion

		#region IToXmlNode Members

		public System.Xml.XmlElement ToXmlNode(bool bEncodeBinToBase64)
		{
			throw new Exception("Not yet implemented");
		}

		public bool InitFromXmlNode(System.Xml.XmlElement node)
		{
			throw new Exception("Not yet implemented");
		}

		#endregion
	}
}
