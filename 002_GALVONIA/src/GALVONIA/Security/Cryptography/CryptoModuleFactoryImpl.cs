using System;
using System.Security.Cryptography;
using GALVONIA.Net.Sockets;

namespace GALVONIA.Security.Cryptography
{
	/// <summary>
	/// Standard implementation of the factory:
	/// </summary>
	internal abstract class CryptoModuleFactoryImpl : ICryptoModuleFactory
	{
		/// <summary>
		/// Default TripleDES key
		/// </summary>
		[CLSCompliant(false)]
		protected static TripleDESKey _stdTripleDESKey = new TripleDESKey( new byte[] {0x01,0x02,0x03,0x04,0x05,0x06,0x07,0x08,0x09,0x0a,0x0b,0x0c,0x0d,0x0e,0x0f,0x10,0x11,0x12,0x13,0x14,0x15,0x16,0x17,0x18},
			new byte[] {0x01,0x02,0x03,0x04,0x05,0x06,0x07,0x08 } );

		#region protected constructor
		/// <summary>
		/// Protected, so only derived factories, which supply the TripleDES and AES modules, can be
		/// created.
		/// </summary>
		protected CryptoModuleFactoryImpl()
		{
		}
		#endregion

		#region ICryptoModuleFactory Members

		/// <summary>
		///		Standard implementation of the TripleDES encryption module.
		/// </summary>
		/// <returns>ICryptographyModule: Object which can encrypt/decrypt.</returns>
		public abstract ICryptographyModule CreateTripleDESCryptoModule();

		/// <summary>
		///		Standard implementation of the TripleDES encryption module.
		/// </summary>
		/// <returns>ICryptographyModule: Object which can encrypt/decrypt.</returns>
		public abstract ICryptographyModule CreateTripleDESCryptoModule( TripleDESKey key );

		#endregion

		/// <summary>
		/// Returns the plain (non-encrypting) crypto module, see <see cref="PlainModule"/>.
		/// </summary>
		public ICryptographyModule CreatePlainCryptoModule()
		{
			// Every call returns whatever PlainModule.GetPlainModule gives, so no key or IV is
			// prepared here.
			return PlainModule.GetPlainModule();
		}


		/// <summary>
		/// Virtual, so a derived factory can return its own channel type. The default wraps the
		/// given channel and module without any checks of its own.
		/// </summary>
		public virtual ICryptoCommChannel CreateCryptoCommChannel( ICommChannel commChannel, ICryptographyModule cryptoModule )
		{
			return new CryptoCommChannel( commChannel, cryptoModule );
		}


		#region ICryptoModuleFactory Members
		/// <summary>
		/// The AES overloads are all abstract; the concrete factory chooses the key, IV, cipher
		/// mode and padding.
		/// </summary>
		public abstract ICryptographyModule CreateAESCryptoModule();

		public abstract ICryptographyModule CreateAESCryptoModule(AESKey key);

		public abstract ICryptographyModule CreateAESCryptoModule(byte[] key, byte[] IV);

		public abstract ICryptographyModule CreateAESCryptoModule( AESKey key, CipherMode mode);

		public abstract ICryptographyModule CreateAESCryptoModule( AESKey key, CipherMode mode, PaddingMode paddingMode);
		#endregion

	}
}
