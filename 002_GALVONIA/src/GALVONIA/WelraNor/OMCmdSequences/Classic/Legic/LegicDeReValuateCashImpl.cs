using System;
using GALVONIA.WelraNor.ProtocolLayer;

namespace GALVONIA.WelraNor.OMCmdSequences.Classic.Legic
{
	/// <summary>
	/// Debit or load command. The constructor fixes the operator byte; Value and the search
	/// properties supply the rest of the frame.
	/// </summary>
	internal class LegicDeReValuateCashImpl : LegicCommandImpl, ILegicCommand
	{

        #region fields...
        #region const fields...
		/// Beim LEGIC Befehl CASH gibt es auch den speziellen Fall, dass der Betrag von SAM2 an ein Medium 
		/// übertragen werden soll. In diesem Fall wird der Wert in ein 24Bit Word übertragen. 
		/// Beispiel: wird devalue als 1 byte im String gesendet wird es als 0x900000 interpretiert, 
		/// wird revalue als FF angegeben, so wird dieser Wert als 0xF00000 interpretiert. 
		/// In diesem Fall müssen die beiden tatsächlichen Operatoren verwendet werden, 
		/// um daraus den vollständigen String zu bilden...
		private const byte revaluateValue = 0xF1;
		private const byte devaluateValue = 0x90;
		#endregion

		#region properties - backingstores...
		private byte _valuate;
		private int _value;
		#endregion
		#endregion


        #region construction...
		/// <summary>
		/// Konstruktor.
        /// Initialisiert ein Objekt der Klasse LegicDeReValuateCashImpl.
		/// </summary>
		/// <param name="revaluate">true wenn ReValuate, false wenn DeValuate</param>
		/// <param name="value">Wert der auf die Karte hinzugefügt (bzw.) 
		/// abgezogen werden soll, im Bereich von 0 - 0xffffff</param>
		public LegicDeReValuateCashImpl(bool revaluate, int value)
		{
			// The operator is fixed at construction and has no setter. Switching between debit and
			// load needs a new instance.
			_valuate = revaluate ? revaluateValue : devaluateValue; 
			Value = value;

		}
		#endregion
        #region...properties
		#region public...
		#region read/write...
		/// <summary>
		/// Gets or sets the Value backing store.
		/// </summary>
		public int Value
		{
			get { return _value; }
			set
			{
				_isDirty = true;
				// The value must fit in 24 bits because the frame carries it as three bytes.
				if (value >= 0 && value <= 0xffffff)
					_value = value;
				else
					throw new ArgumentOutOfRangeException("LegicDeReValuateCashImpl.Value: Parameter is out of range. Valid values are  0-16777215.");
			}
		}
		#endregion
		#region read access...
		#region PaymentCommand implementation...
		public override byte[] RawData
		{
			get
			{
				if (_isDirty)
				{
					// ESC 0xB6 SL BLEN TIO DevREVAL VL VAL1 VAL2 VAL3 CLEN [CDATA] SI ST SCLEN [SCDATA]
					byte[] uid = SearchProperties.SearchUIDAsBytes;
					byte[] searchString = SearchProperties.SearchStringAsBytes;

					int index = 0;
					// 18 covers every fixed byte, including the three value bytes that are written
					// twice. Example: a 4-byte UID with no search string gives 22 bytes in total.
					const int staticLength = 18;
					int totalLength = staticLength + uid.Length + searchString.Length;
					byte[] data = new byte[totalLength];
					data[index++] = 0x1B; // ESC
					data[index++] = 0xB6; // LEGIC
					data[index++] = 5; // Kod
					// Length of everything after the first four header bytes. Example: a total of
					// 22 gives 18.
					data[index++] = (byte)(totalLength - 4); // BLength
					data[index++] = (byte)Timeout; // Timeout
					data[index++] = 0x07; // kod
					data[index++] = (byte)_valuate; // Valuate
					// Each value byte is also copied three positions ahead, so the frame holds the
					// 24-bit value twice. Example: 0x012345 gives 01 23 45 01 23 45.
					data[index + 3] = data[index++] = (byte)((Value & 0xFF0000) >> 16); // VL
					data[index + 3] = data[index++] = (byte)((Value & 0xff00) >> 8); // VAL2
					data[index + 3] = data[index++] = (byte)(Value & 0xff); // VAL3
					// Skips the copy bytes that were already written above.
					index += 3; // Leave rom for the additional value bytes
					data[index++] = (byte)uid.Length; // CLEn
					if (uid.Length > 0)
					{
						Buffer.BlockCopy(uid, 0, data, index, uid.Length);
						index += uid.Length;
					}
					data[index++] = (byte)SearchProperties.SearchIndex; // SearchMode
					data[index++] = (byte)SearchProperties.SegmentType; // SegmentType
					data[index++] = 0x07; // StampLength
					data[index++] = (byte)searchString.Length; // BC
					if (searchString.Length > 0)
						Buffer.BlockCopy(searchString, 0, data, index, searchString.Length);
				
					// Assigning RawData stores the frame in the base class, and clearing the flag
					// lets later reads reuse it until a setter changes something.
					RawData = data;
					_isDirty = false;
				}

				return base.RawData;
			}
		}
		#endregion
		#endregion
		#endregion
		#endregion
	}
}
