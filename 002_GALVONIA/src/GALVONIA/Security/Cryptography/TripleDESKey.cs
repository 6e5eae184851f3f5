using System.Security.Cryptography;

namespace GALVONIA.Security.Cryptography
{
	/// <summary>
	///		TripleDESKey holds the two needed parameters for 3DES encryption: key and IV (Initvector).
	///		<br>Note that by 3DES encryption with the .NET Cryptography framework the IV is usually 8 bytes log and
	///		the key is 24 bytes 
	///		long. TripleDESKey creates them the way.</br>
	///</summary>
	internal struct TripleDESKey
	{
		/// <summary>
		///		Creates a key of 24 bytes length and an IV of 8 bytes length with random content.
		/// </summary>
		public static TripleDESKey CreateKey()
		{
			// 24 bytes holds three 8-byte DES keys; the IV is one 8-byte DES block.
			byte[] key	 = new byte[24];
			byte[] IV = new byte[8];

			// A cryptographic random generator is used and disposed after both arrays are filled.
			using(RandomNumberGenerator rng = RandomNumberGenerator.Create())
			{
				rng.GetBytes(key);
				rng.GetBytes(IV);
			}

			return new TripleDESKey(key,IV);
		}

		#region public constructor
		/// <summary>
		///		Constructor, stores the given key and IV.
		/// </summary>
		/// <param name="key">key</param>
		/// <param name="IV">IV (Initialization Vector)</param>
		public TripleDESKey(byte[] key, byte[] IV)
		{
			// Stores references without copying or checking length. default(TripleDESKey) holds
			// null for both.
			_tdesKey = key;
			_tdesIV	 = IV;
		}
		#endregion

		#region public properties
		/// <summary>
		///		TripleDES key.
		///	</summary>
		/// <returns>
		///		Returns TripleDES key (array).
		/// </returns>
		public byte[] TDESKEY
		{
			get
			{
				// Returns the stored array itself, so writing to it changes the key.
				return _tdesKey;
			}
		}


		/// <summary>
		///		TripleDES initialization vector.
		///	</summary>
		/// <returns>
		///		Returns TripleDES initialization vector (array).
		/// </returns>
		public byte[] TDESIV
		{
			get
			{
				return _tdesIV;
			}
		}
		#endregion


		#region private field
		private byte[]		_tdesKey;
		private byte[]		_tdesIV;
		#endregion
	}
}
