/*
 * Encrypts outgoing data with the crypto module before handing it to the wrapped channel, and
 * decrypts data the wrapped channel receives before raising it again to this class's own
 * subscribers. The constructor links the two paths by subscribing to the inner channel's event.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace GALVONIA.Security.Cryptography
{
	/// <summary>
	/// Summary description for CryptoCommChannel.
	/// </summary>
	internal class CryptoCommChannel : ICryptoCommChannel
	{
		private GALVONIA.Net.Sockets.ICommChannel _commChannel;
		private ICryptographyModule _cryptoModule;


		public CryptoCommChannel(GALVONIA.Net.Sockets.ICommChannel commChannel, ICryptographyModule cryptoModule)
		{
			_commChannel = commChannel;
			_cryptoModule = cryptoModule;

			// Only the channel passed here is subscribed; a channel set later through
			// UndecoratedCommChannel is not.
			_commChannel.ReceivedData += new GALVONIA.Net.Sockets.ReceivedDataEventHandler(_commChannel_ReceivedData);		
		}


		~CryptoCommChannel()
		{
			Dispose();
		}


		#region Events

		public event GALVONIA.Net.Sockets.ReceivedDataEventHandler ReceivedData;

		#endregion


		#region Methods

		/// <summary>
		/// Locks on this instance, so concurrent sends are encrypted and sent one at a time.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public void SendData(byte[] data)
		{
			try
			{
				// A null channel, as after Dispose, drops the data without error.
				if (_commChannel != null) _commChannel.SendData(_cryptoModule.Encrypt(data));
			}
			catch (Exception ex)
			{
				// Failures are logged and rethrown, so the caller can tell the data was not sent.
				Debug.WriteLine("CryptoCommChannel.SendData exeption:" + ex.Message);
				Debug.Assert(false, ex.Message);
				throw;
			}
		}

		#endregion


		private void _commChannel_ReceivedData(object sender, GALVONIA.Net.Sockets.ReceivedDataEventArgs e)
		{
			try
			{
				// The args object is changed in place, so any later handlers on the inner channel
				// also get the decrypted bytes.
				e.Data = _cryptoModule.Decrypt(e.Data);
				if (ReceivedData != null) ReceivedData(sender, e);
			}
			catch (Exception ex)
			{
				// Failures are only logged, not rethrown.
				Debug.WriteLine("CryptoCommChannel._commChannel_ReceivedData exeption:" + ex.Message);
				Debug.Assert(false, ex.Message);
			}
		}


		#region Properties

		/// <summary>
		/// Non encrypted non protected IComChannel that does the real data - read/write
		/// </summary>
		public GALVONIA.Net.Sockets.ICommChannel UndecoratedCommChannel
		{
			get { return _commChannel; }
			set { _commChannel = value; }
		}

		public ICryptographyModule CryptoModule
		{
			get { return _cryptoModule; }
			set { _cryptoModule = value; }
		}

		#endregion


		#region IDisposable Members

		public void Dispose()
		{
			if (_commChannel != null) _commChannel = null;
			if (_cryptoModule != null)
			{
				_cryptoModule = null;
			}
		}

		#endregion

	}
}
