using System.Net;
using GALVONIA.Net.Sockets;
using GALVONIA.Security.Cryptography;

namespace GALVONIA.WelraNor.DataLayer
{
	class ClientConfigImpl : IClientConfig
	{
		private System.Net.IPAddress _remoteAddress = new System.Net.IPAddress(new byte[] {127, 0, 0, 1});
		private int _remotePort = 65006;
		private GALVONIA.Security.Cryptography.ICryptoSettings _crpytoSettings = GALVONIA.Security.Cryptography.CryptographyFactory.CreatePlainCryptoSettings();

		public ClientConfigImpl()
		{
		}

		public ClientConfigImpl(
			System.Net.IPAddress address, 
			int port, 
			GALVONIA.Security.Cryptography.ICryptoSettings settings)
		{
			// Values are stored exactly as given, with no null or range checks.
			RemoteAddress = address;
			RemotePort = port;
			CryptoSettings = settings;
		}

		#region IClientConfig Members

		public System.Net.IPAddress RemoteAddress
		{
			get { return _remoteAddress; }
			set { _remoteAddress = value; }
		}

		public int RemotePort
		{
			get { return _remotePort; }
			set { _remotePort = value; }
		}

		public GALVONIA.Security.Cryptography.ICryptoSettings CryptoSettings
		{
			get { return _crpytoSettings; }
			set { _crpytoSettings = value; }
		}

		#endregion

		public override string ToString()
		{
			return string.Format("ClientConfigImpl: \r\n" +
				"RemoteAddress:{0}\r\n" +
				"RemotePort:{1}\r\n" +
				"CryptoSettings:{2}", 
				RemoteAddress, 
				RemotePort, 
				CryptoSettings);
		}
	}
}
