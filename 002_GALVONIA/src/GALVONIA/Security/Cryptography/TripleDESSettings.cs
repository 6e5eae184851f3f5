/*
 * Settings offering TRIPLE_DES, carrying the key and IV the handshake passes to the factory's
 * TripleDES module.
 */
namespace GALVONIA.Security.Cryptography
{
	/// <summary>
	/// Settings for 3DES encryption
	/// </summary>
	internal class TripleDESSettings : CryptoSettingsImpl, ITripleDESSettings
	{
		public TripleDESSettings()
		{
			// A random key; the peer needs the same key, or the encrypted GO check fails.
			Key = TripleDESKey.CreateKey();
			_cryptoLevel = CryptographyLevel.TRIPLE_DES;
		}

		public TripleDESSettings( TripleDESKey key )
		{
			Key = key;
			_cryptoLevel = CryptographyLevel.TRIPLE_DES;
		}

		#region ITripleDESSettings Members
		public TripleDESKey Key
		{
			get
			{
				return _key;
			}
			set
			{
				_key = value;
			}
		}

		private TripleDESKey _key;
		#endregion
	}
}
