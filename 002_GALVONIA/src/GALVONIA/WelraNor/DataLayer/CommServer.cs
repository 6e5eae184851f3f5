/*
 * Accepts TCP connections on a configured port and keeps one crypto-wrapped channel per connected
 * client in a synchronized table keyed by the client's remote info. StartCommServer stores the
 * configuration and calls RestartCommServer, which replaces any existing listener and subscribes
 * to its connection event. Each accepted connection is wrapped, stored and hooked to per-client
 * handlers. Received bytes go as a MemoryStream to the ICommServerIP callback, while a connection
 * error removes the client and reports how many remain. SendData either broadcasts to every stored
 * client or targets one, and static helpers search an encoded phrase inside a ByteCollection.
 */
namespace GALVONIA.WelraNor.DataLayer
{
	using System;
	using System.Collections;
	using System.Net;
	using System.Net.Sockets;
	using System.Text;
	using GALVONIA.Net.Sockets;
	using GALVONIA.Collections;
	using GALVONIA.Security.Cryptography;
	using NLog;

	internal class CommServer : IDisposable
	{
		/// <summary>
		/// Separate logger used only for dumping broadcast payloads as ASCII text.
		/// </summary>
		private static Logger _socketLogger = LogManager.GetLogger("COMMServerSocketLog");

		private static Logger _logger  = LogManager.GetLogger(typeof(CommServer).FullName);
		
		private ICryptoModuleFactory _cryptoModuleFactory;
		ICryptoSettings[] _cryptoSettings;
		
		private ITCPServer _tcpServer = null;
		private IServerConfig _serverConf = null;
		// Synchronized: clients connect and disconnect on socket threads while SendData runs.
		private Hashtable _clientChannels = Hashtable.Synchronized(new Hashtable());
		private ICommServerIP _commServer = null;
		public IServerConfig ServerConf { get { return _serverConf; } }


		internal CommServer(ICommServerIP commServer)
		{
			_logger.Debug("CommServer.CommServer start");
			_cryptoModuleFactory = CryptographyFactory.CreateCryptoModuleFactory();
			_logger.Debug("CommServer.CommServer end (_cryptoModuleFactory="+(_cryptoModuleFactory==null ? "null":"not null"));
			// The field is still null here, so a non-null argument is always stored. A null
			// argument leaves it null.
			if (_commServer == null)
				if (commServer != null)
					_commServer = commServer;
		}
		/// <summary>
		/// Must run before any send or receive, because RestartCommServer and the handlers read
		/// _serverConf.
		/// </summary>
		public void StartCommServer(IServerConfig serverConf)
		{
			_serverConf = serverConf;
			if (_logger.IsDebugEnabled) {
				StringBuilder sb= new StringBuilder();
				sb.Append("CommServer.StartCommServer start" +
					", _serverConf.ListenPort=");
				sb.Append(_serverConf.ListenPort);
				if (_serverConf.RestrictedToIpAddresses != null) {
					sb.Append(", _serverConf.RestrictedToIpAddresses=");
					for(int i=0;i < _serverConf.RestrictedToIpAddresses.Length; i++) {
						sb.Append(_serverConf.RestrictedToIpAddresses[i]);
						if (i < _serverConf.RestrictedToIpAddresses.Length -1)
							sb.Append(',');
					}
				}
				_logger.Debug(sb.ToString());
			}
			RestartCommServer();
		}
		/// <summary>
		/// Failures are logged and rethrown, so a caller of StartCommServer sees the listen error.
		/// </summary>
		protected void RestartCommServer()
		{
			try {
				_logger.Debug("CommServer.RestartCommServer start");
				if (_tcpServer != null) 
					_tcpServer.Dispose();
				_tcpServer = TCPFactory.CreateTCPServer();
				_tcpServer.ConnectionEstablished += new ConnectionEventHandler(_tcpServer_ConnectionEstablished);
				IPAddress[] tryListen;
				// With remote connections disabled only the loopback address is listened on;
				// otherwise the restricted address list from the configuration is passed as given.
				if (_serverConf.RemoteConnectionEnabled==false) 
					tryListen = new IPAddress[]{IPAddress.Loopback};
				else
					tryListen = _serverConf.RestrictedToIpAddresses;
				_tcpServer.Listen(_serverConf.ListenPort, tryListen );
				
				// Only one plain settings entry is offered, and every connection accepted
				// afterwards is wrapped with this array.
				_cryptoSettings = new ICryptoSettings[]{CryptographyFactory.CreatePlainCryptoSettings(
					)};
				_logger.Debug("CommServer.RestartCommServer end");
			} catch(Exception ex) {
				_logger.FatalException("RestartCommServer: " + ex.Message, ex);
				_logger.Fatal("DataServerImpl.Init {0}", ex);
				throw;
			}
		}

		private void _tcpServer_ConnectionEstablished(object sender, ConnectionEventArgs e)
		{
			try {
				_logger.Debug("DataServerImpl._tcpServer_ConnectionEstablished start", sender);

				// Hashtable.Add throws on a duplicate key, so any leftover entry for the same
				// remote info is dropped first.
				_clientChannels.Remove(e.RemoteInfo);
				
				_logger.Info("CommServer: Connection from {0} established.",((IIPRemoteInfo)e.RemoteInfo).Address);
			
				IClientCommChannel clientCommChannel = CryptographyFactory.CreateCryptoCommChannel(true, e.CommChannel, _cryptoSettings);
				ClientInfo clInfo = new ClientInfo(clientCommChannel, e.RemoteInfo);
				 
				_clientChannels.Add(clInfo._remoteInfo, clInfo);
				ConnectClientEvents(clInfo._clientCommChannel);
				
				_logger.Debug("CommServer._tcpServer_ConnectionEstablished end", sender);
			}
			catch(Exception ex) {
				_logger.Fatal("CommServer._tcpServer_ConnectionEstablished {0}", ex);
			}
		}
		/// <summary>
		/// Public so that channels created elsewhere can be hooked to the same handlers.
		/// DisconnectClientEvents can unsubscribe with new delegate instances because delegates
		/// compare equal by target and method.
		/// </summary>
		public void ConnectClientEvents(IClientCommChannel client)
		{
			try {
				_logger.Debug("CommServer.ConnectClientEvents start", client);
				client.ConnectionError += new ConnectionErrorEventHandler(_client_ConnectionError);
				client.ReceivedData += new ReceivedDataEventHandler(_client_ReceivedData);
				client.ShuttingDown += new ShuttingDownEventHandler(_client_ShuttingDown);
				client.ShutDown += new ShutDownEventHandler(_client_ShutDown);
				_logger.Debug("CommServer.ConnectClientEvents end");
			}
			catch(Exception ex) {
				_logger.Fatal("CommServer.ConnectClientEvents {0}", ex);
			}
		}
		protected void DisconnectClientEvents(IClientCommChannel client)
		{
			try {
				_logger.Debug("CommServer.DisconnectClientEvents start", client);
				client.ConnectionError -= new ConnectionErrorEventHandler(_client_ConnectionError);
				client.ReceivedData -= new ReceivedDataEventHandler(_client_ReceivedData);
				client.ShuttingDown -= new ShuttingDownEventHandler(_client_ShuttingDown);
				client.ShutDown -= new ShutDownEventHandler(_client_ShutDown);
				_logger.Debug("CommServer.DisconnectClientEvents end");
			}
			catch(Exception ex) {
				_logger.Fatal("CommServer.DisconnectClientEvents {0}", ex);
			}
		}
		/// <summary>
		/// Returns the index of the first byte where the encoded phrase starts, searching start
		/// positions from startIndex up to, but excluding, the end index; any failure, including an
		/// empty phrase whose buffer[0] throws, is logged and yields -1.
		/// </summary>
		public static int SearchStringInByteArray(ByteCollection data,string searchPhrase, int startIndex, int count, Encoding enc) 
		{
			try {
				_logger.Debug("CommServer.SearchStringInByteArray start, searchPhrase={0}, count={1}, enc={2}", searchPhrase, startIndex, count, enc);
				if (data.Count == 0)
					return -1;
				byte[] searchPhraseBuffer = enc.GetBytes(searchPhrase);

				// count acts as an absolute exclusive end index capped at data.Count, not as a
				// length. The value -1 is smaller than any non-empty count, so it becomes -1 and
				// the next line turns it into the whole collection.
				int endSearch = count < data.Count ? count : data.Count;
				if (endSearch == -1) endSearch = data.Count;
				for (int start=startIndex; start < endSearch; start ++) 
				{
					// Example: data "ABCABD", phrase "ABD", count -1 gives end 6. At 0, "AB"
					// matches but C breaks. At 3, all three bytes match, so 3 is returned.
					if (data[start] == searchPhraseBuffer[0])
					{
						int c=0;
						for (; c < searchPhraseBuffer.Length; c++) {
							// A match may extend past the end index but not past the data. Once
							// one start runs off the end, every later start would too, so the
							// whole search ends with -1.
							if (start+c >= data.Count)
								return -1;
						
							if (data[start+c] != searchPhraseBuffer[c])
							{
								break;
							}
						}
						if (c == searchPhraseBuffer.Length)
							return start;
					}
				}
				_logger.Debug("CommServer.SearchStringInByteArray end");
			}
			catch(Exception ex) {
				_logger.Fatal("CommServer.SearchStringInByteArray {0}", ex);
			}
			return -1;
		}
		public static int SearchStringInByteArray(ByteCollection data,string searchPhrase, int startIndex, int count) 
		{
			return SearchStringInByteArray(data, searchPhrase, startIndex, count, Encoding.ASCII);
		}
		public static int SearchStringInByteArray(ByteCollection data,string searchPhrase) 
		{
			return SearchStringInByteArray(data, searchPhrase, 0, -1);
		}
		public void SendData(byte[] data)
		{
			try {
				_logger.Debug("CommServer.SendData start", data);
				// A copy taken under the table's lock is sent to, so a client that connects or
				// disconnects meanwhile does not break the enumeration.
				ArrayList clients;
				lock (_clientChannels.SyncRoot)
					clients = new ArrayList(_clientChannels.Values);
				// Sends run one after another on the caller's thread; an exception from one client
				// jumps to the catch, so the clients after it in the copy are not sent to.
				foreach(ClientInfo clInfo in clients)
				{
					SendData(clInfo._clientCommChannel, data);
					
				}
				if (_socketLogger.IsInfoEnabled)
				{
					_socketLogger.Info("CommServer.SendData: " + Encoding.ASCII.GetString(data, 0, data .Length));
				}
				_logger.Debug("CommServer.SendData end");
			}
			catch(Exception ex) {
				_logger.Fatal("CommServer.SendData {0}", ex);
			}
		}
		public void SendData(IClientCommChannel client, byte[] data)
		{
			client.SendData(data);
		}
		/// <summary>
		/// Throws when the remote info is not a key in the table, for example after the client was
		/// removed by an error or shutdown.
		/// </summary>
		public void SendData(IRemoteInfo client, byte[] data)
		{
			if (_clientChannels.Contains(client)) {
				ClientInfo clInfo = (ClientInfo) _clientChannels[client];
				SendData(clInfo._clientCommChannel, data);
			}
			else
				throw new ArgumentOutOfRangeException("the client requested as send target is not available");
		}
		private void _client_ConnectionError(object sender, ConnectionErrorEventArgs e)
		{
			try {
				_logger.Warn("CommServer._client_ConnectionError start {0}", e.SocketException);
				// The Hashtable indexer returns null for a missing key, so an error for a client
				// already removed neither removes nor notifies again.
				ClientInfo clInfo = (ClientInfo) _clientChannels[e.RemoteInfo];
				if (clInfo != null) {
					_clientChannels.Remove(e.RemoteInfo);
					// The count passed is taken after removal, so it is the number of clients
					// still connected.
					_commServer.DisconnectedFromRemoteClient(clInfo, _clientChannels.Count);
				}
				_logger.Warn("CommServer._client_ConnectionError end");
			}
			catch(Exception ex) {
				_logger.Fatal("CommServer._client_ConnectionError {0}", ex);
			}
		}
		/// <summary>
		/// Virtual so a subclass can handle incoming bytes itself. Data from a remote info not in
		/// the table gives a null clInfo and is dropped.
		/// </summary>
		protected virtual void ProcessReceivedData(ClientInfo clInfo, ReceivedDataEventArgs e) {
			if (clInfo != null) {
				System.IO.MemoryStream m = new System.IO.MemoryStream(e.Data);
				_commServer.ProcessReceivedData(e.RemoteInfo, m);
			}
		}

		public virtual void ConnectedToRemoteClient(ClientInfo clInfo) {
			_logger.Debug("CommServer.ConnectedToRemoteClient start");
			_logger.Debug("CommServer.ConnectedToRemoteClient end");
		}
		private void _client_ReceivedData(object sender, ReceivedDataEventArgs e)
		{
			try {
				ClientInfo clInfo = (ClientInfo) _clientChannels[e.RemoteInfo];
				ProcessReceivedData(clInfo, e);
			}
			catch(Exception ex) {
				_logger.Fatal("CommServer._client_ShuttingDown {0}", ex);
			}

		}
		private void _client_ShuttingDown(object sender, ShuttingDownEventArgs e)
		{
			try {
				_logger.Debug("CommServer._client_ShuttingDown {0}", e);
			}
			catch(Exception ex) {
				_logger.Fatal("CommServer._client_ShuttingDown {0}", ex);
			}

		}

		private void _client_ShutDown(object sender, ShutDownEventArgs e)
		{
			try {
				_logger.Debug("CommServer._client_ShutDown start");
				// Unlike the error path, a normal shutdown only removes the entry and does not
				// call DisconnectedFromRemoteClient; removing a missing key does nothing.
				_clientChannels.Remove(e.RemoteInfo);
				_logger.Debug("CommServer._client_ShutDown end");
			}
			catch(Exception ex) {
				_logger.Fatal("CommServer._client_ShutDown {0}", ex);
			}

		}

		/// <summary>
		/// The listener is disposed first so that no new clients are added. Then each stored
		/// channel is disposed and the table is emptied; errors are logged, not thrown.
		/// </summary>
		public void Dispose()
		{
			try {
				_logger.Debug("CommServer.Dispose start");
				_tcpServer.Dispose();
				foreach(DictionaryEntry de in _clientChannels)
					((ClientInfo) de.Value)._clientCommChannel.Dispose();
				_clientChannels.Clear();
				_logger.Debug("CommServer.Dispose end");
			}
			catch(Exception ex) {
				_logger.Fatal("CommServer.Dispose {0}", ex);
			}
			GC.SuppressFinalize(this);
		}
	}
}
