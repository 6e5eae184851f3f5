/*
 * Reports a fixed cryptography level; a plain instance offers PLAIN.
 */
namespace GALVONIA.Security.Cryptography
{
	/// <summary>
	/// Settings for plain (unencrypted) communication.
	/// </summary>
	internal class CryptoSettingsImpl : ICryptoSettings
	{

		/// <summary>
		/// Protected so derived constructors can replace PLAIN after the base constructor runs.
		/// </summary>
		protected CryptographyLevel	_cryptoLevel;

		public CryptoSettingsImpl()
		{
			_cryptoLevel = CryptographyLevel.PLAIN;
		}

		#region ICryptoSettings Members

		public CryptographyLevel CryptoLevel
		{
			get
			{
				return _cryptoLevel;
			}
		}

		#endregion
	}
}
