/*
 * Builds the data-layer server and client objects. Every config-based server overload fills a
 * ServerConfigImpl and passes it to CreateDataServer(IServerConfig); constructing DataServerImpl
 * there starts the comm server with that config. The client path opens a comm client and waits for
 * its socket before wrapping it in a DataClientImpl. Failures are logged as fatal and rethrown.
 */
namespace GALVONIA.WelraNor.DataLayer 
{
	using NLog;
	using System;
	using System.Net;
	using GALVONIA.Net.Sockets;
	using GALVONIA.Security.Cryptography;
	using GALVONIA.WelraNor.Utils;
	using GALVONIA.WelraNor.FunctionLayer;

	internal class DataFactory
	{
		private static Logger _logger  = LogManager.GetLogger(typeof(DataFactory).FullName);

		/// <summary>
		/// Returns a ServerConfigImpl with its own defaults, for the caller to fill and pass to
		/// CreateDataServer(IServerConfig).
		/// </summary>
		public static IServerConfig CreateServerConfig()
		{
			return new ServerConfigImpl();
		}
		/// <summary>
		/// Accepts remote connections from any address, since no restriction list is set here.
		/// </summary>
		internal static IDataServer CreateDataServer(int listenPort)
		{
			try {
				IServerConfig a = new ServerConfigImpl();
				a.ListenPort = listenPort;
				a.RemoteConnectionEnabled = true;
				return CreateDataServer(a);			
			}
			catch(Exception ex) {
				_logger.Fatal("DataFactory.CreateDataServer0 {0}", ex);
				throw;
			}

		}
		/// <summary>
		/// Same as the port-only overload, but the config also carries the list of allowed
		/// addresses.
		/// </summary>
		internal static IDataServer CreateDataServer(IPAddress[] restrictedToIpAddresses, int listenPort)
		{
			try {
				IServerConfig a = new ServerConfigImpl();
				a.ListenPort = listenPort;
				a.RemoteConnectionEnabled = true;
				a.RestrictedToIpAddresses = restrictedToIpAddresses;
				return CreateDataServer(a);
			}
			catch(Exception ex) {
				_logger.Fatal("DataFactory.CreateDataServer1 {0}", ex);
				throw;
			}
		}
		/// <summary>
		/// All config-based overloads end here, and the DataServerImpl constructor calls
		/// StartCommServer. The returned server is therefore already started with serverConf.
		/// </summary>
		internal static IDataServer CreateDataServer(IServerConfig serverConf)
		{
			try {
				_logger.Debug("CreateDataServer start");
				_logger.Debug("CreateDataServer end");
				return new DataServerImpl(serverConf);
			}
			catch(Exception ex) {
				_logger.Fatal("DataFactory.CreateDataServer4 {0}", ex);
				throw;
			}
		}

		/// <summary>
		/// Unlike the config overload, this does not call StartCommServer; it only attaches to the
		/// given commServer and uses config as the network settings.
		/// </summary>
		internal static IDataServer CreateDataServer(ICommServer commServer, OMConfig config)
		{
			try {
				_logger.Debug("CreateDataServer");
				return new DataServerImpl(commServer, config);
			}
			catch(Exception ex) {
				_logger.Fatal("DataFactory.CreateDataServer5 {0}", ex);
				throw;
			}
		}
		/// <summary>
		/// This overload and the next always throw NotSupportedException.
		/// </summary>
		internal static IDataServer CreateDataServer(int listenPort, IPAddress[] restrictedToRemoteAddresses) {
			throw new NotSupportedException();
		}
		internal static IDataServer CreateDataServer(int listenPort, IPAddress listenAddress, IPAddress[] restrictedToRemoteAddresses) {
			throw new NotSupportedException();
		}

		/// <summary>
		/// Polls SocketConnected up to 1000 times with 10 ms sleeps, so it waits about 10 s at
		/// most. If the socket is still not connected, it returns null instead of a client. The
		/// connection uses the plain crypto settings from CryptographyFactory.
		/// </summary>
		internal static IDataClient CreateDataClient(IPAddress remoteServer, int remotePort)
		{
			try {
				ClientConfigImpl clientConf = new ClientConfigImpl(remoteServer, remotePort, CryptographyFactory.CreatePlainCryptoSettings());
				GALVONIACommClient testConnection = new GALVONIACommClient(clientConf);
				for(int i=0; i < 1000; i++) {//wait 10 Sek
					if (testConnection.SocketConnected == false) {
						System.Threading.Thread.Sleep(10);
					}
					else {
						break;
					}
				}	
				if (testConnection.SocketConnected) 
					return CreateDataClient((IOMComm)testConnection);
				return null;
			}
			catch (Exception x)
			{
				string tmp = "An exception occured in CreateDataClient(IPAddress remoteServer, int remotePort) "+x.ToString();
				_logger.ErrorException(tmp,x);
				throw x;
			}
		}
		/// <summary>
		/// Wraps the given comm as-is and does no connection check.
		/// </summary>
		internal static IDataClient CreateDataClient(IOMComm inprocessComm)
		{
			return new DataClientImpl(inprocessComm);
		}
	}
}
