using System;

namespace GALVONIA.Security.Cryptography
{

	/// <summary>
	/// Standard Triple DES crypto module implementation.
	/// </summary>
	internal abstract class TripleDESImplModule : ICryptographyModule, IDisposable
	{


		#region constructors & destructor
		/// <summary>
		/// The finalizer calls the abstract Dispose, so a derived Dispose must allow repeated calls
		/// and calls from the finalizer thread.
		/// </summary>
		~TripleDESImplModule()
		{
			Dispose();
		}


		/// <summary>
		///		Default Constructor (with newly initialized key and IV).
		/// </summary>
		public TripleDESImplModule()
		{
			// Uses a fresh random 24-byte key and 8-byte IV. A peer can decrypt the output only if
			// it gets this key some other way.
			_currentKey = TripleDESKey.CreateKey();
		}


		/// <summary>
		///		Constructor with the given key and IV.
		/// </summary>
		public TripleDESImplModule( TripleDESKey key )
		{
			// The struct is copied, but its key and IV arrays stay shared with the caller.
			_currentKey = key;
		}
		#endregion


		/// <summary>
		///		Decryption.
		///	 </summary>
		/// <param name="data">
		///		Should have a lenght of 8*n bytes . No automatical padding is performed in the class, therefor the upper level
		///		class have to do padding.
		/// </param>
		/// <returns></returns>
		public abstract byte[] Decrypt(byte[] data);


		/// <summary>
		///		Encryption.
		///	 </summary>
		/// <param name="data">
		///		Should have a lenght of 8*n bytes . No automatical padding is performed in the class, therefor the upper level
		///		class have to do padding.
		/// </param>
		/// <returns></returns>
		public abstract byte[] Encrypt(byte[] data);
		


		#region IDisposable Members
		/// <summary>
		///		Immediate resource release.
		/// </summary>
		public abstract void Dispose();

		#endregion


		/// <summary>
		///		Key and IV for triple DES encryption.
		/// </summary>
		[CLSCompliant(false)]
		protected TripleDESKey			_currentKey;
	}
}
