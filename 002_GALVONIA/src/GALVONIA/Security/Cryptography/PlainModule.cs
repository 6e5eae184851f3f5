/*
 * Supplies one shared cryptography module whose Encrypt and Decrypt return the same array they
 * receive, leaving data unchanged.
 */
using System;
using System.Runtime.CompilerServices;

namespace GALVONIA.Security.Cryptography
{
	internal class PlainModule : ICryptographyModule, IDisposable
	{
		public static ICryptographyModule GetPlainModule()
		{return _plainModule;}

		private PlainModule()
		{
		}

		~PlainModule()
		{
			this.Dispose();
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		public byte[] Decrypt(byte[] data)
		{
			return data;
		}
		[MethodImpl(MethodImplOptions.Synchronized)]
		public byte[] Encrypt(byte[] data)
		{
			return data;
		}

		public void Dispose(){}

		/// <summary>
		/// Built once when the type initializes; the private constructor makes this the only
		/// instance GetPlainModule returns.
		/// </summary>
		private static readonly PlainModule _plainModule= new PlainModule();
	}
}
