/*
 * Bridges a comm server, which talks to clients, and a function layer, which talks to the local
 * network on a serial port. The first client connect request builds and starts the function layer
 * on the requested port and baud rate. When that layer reports Connected, an "accepted" reply goes
 * back to the client. After that, telegrams from clients are sent into the layer, and telegrams
 * from the layer are raised locally and sent on to the clients. When all clients disconnect, the
 * layer is disposed, and the next request builds a new one.
 */
namespace GALVONIA.WelraNor.DataLayer
{	
	using System;
	using GALVONIA.WelraNor.Utils;
	using System.Collections;
	using GALVONIA.Net.Sockets;
	using GALVONIA.WelraNor.FunctionLayer;
	using NLog;
	
	internal class DataServerImpl : IDataServer
	{
		private static Logger _logger  = LogManager.GetLogger(typeof(DataServerImpl).FullName);
		
		/// <summary>
		/// Set by _omProt_Connected and cleared when all clients disconnect. Later connect requests
		/// get an immediate reply only while it is true.
		/// </summary>
		private bool _omProtConnected = false;
		private ICommServer _commServer = null;
		/// <summary>
		/// Port and baud rate repeated in every connect response. The baud rate holds the enum's
		/// ToString text.
		/// </summary>
		private string _currentRs232Port = string.Empty;
		private string _currentBaudRate = string.Empty;
		private IServerConfig _serverConfig;
		private OMConfig _omConfig;
		private IFunctionLayer _funcLayer = null;

		public event EventHandler Connected;
		public event EventHandler<ErrorProviderEventArgs> ErrorProvider;
		public event EventHandler<ReceivedTelegramEventArgs> ReceivedTelegram;

		/// <summary>
		/// Handlers are attached before StartCommServer, so they are already in place when the
		/// server starts listening.
		/// </summary>
		internal DataServerImpl(IServerConfig serverConf)
		{
			_serverConfig = serverConf;
			// default radio settings; a client's connect request names the port and baud rate
			_omConfig = new OMConfig();

			ICommServerIP commServer = new GALVONIACommServer();
			_commServer = commServer;
			ConnectCommServerEvents();
			commServer.StartCommServer(_serverConfig);
		}
		/// <summary>
		/// _serverConfig stays null on this path, and the comm server is not started here.
		/// </summary>
		internal DataServerImpl(ICommServer commServer, OMConfig config)
		{
			_omConfig = config;
			_commServer = commServer;
			ConnectCommServerEvents();
		}
		
		/// <summary>
		/// Only the IP variant of the comm server exposes ShutDown.
		/// </summary>
		private void ConnectCommServerEvents()
		{
			_commServer.ReceivedTelegram += new EventHandler<ReceivedTelegramEventArgs>(_commServer_ReceivedTelegram);
			_commServer.ConnectRequest += new ConnectRequestEventHandler(_commServer_ConnectRequest);
			_commServer.AllClientsDisconnected += new AllClientsDisconnectedEventHandler(_commServer_AllClientsDisconnected);
			
			if (_commServer is ICommServerIP)
			{
				((ICommServerIP)_commServer).ShutDown += new ShutDownEventHandler(_commServer_ShutDown);
			}
		}


		/// <summary>
		/// With no function layer yet, the baud text is reduced to a number: for example "Bd_19200"
		/// becomes 19200, which is then cast to GALVONIA_BaudRate. The reply to this first request
		/// is sent later by _omProt_Connected. With a layer already present, a request is answered
		/// only once connected, and the IP variant addresses the reply to the requester. A request
		/// arriving while the layer is still connecting gets no reply here.
		/// </summary>
		internal void _commServer_ConnectRequest(object sender, ConnectRequestEventArgs e)
		{
			if (FuncLayer == null) {
				ConnectLocalOMNetwork(e.RS232Port, (GALVONIA_BaudRate)Convert.ToInt32(e.BaudRate.Replace("Bd_", "")));
			}
			else {
			
				if (_omProtConnected) {
						if (_commServer is ICommServerIP)
							((ICommServerIP) _commServer).SendConnectResponse("accepted", _currentRs232Port,_currentBaudRate, (IRemoteInfo) e.Requester);
						else
							_commServer.SendConnectResponse("accepted", _currentRs232Port,_currentBaudRate);
				}
			}
		}
		/// <summary>
		/// A client telegram is dropped if no function layer exists.
		/// </summary>
		private void _commServer_ReceivedTelegram(object sender, ReceivedTelegramEventArgs e)
		{
			Send(e.Telegram);
		}		
		/// <summary>
		/// Setting FuncLayer to null unhooks and disposes the layer, so the next connect request
		/// starts from scratch.
		/// </summary>
		private void _commServer_AllClientsDisconnected(object sender, EventArgs e)
		{
			_logger.Debug("DataServerImpl._commServer_AllClientsDisconnected start");
			
			if (FuncLayer != null) {
				_logger.Debug("DataServerImpl._commServer_AllClientsDisconnected disposing this.TeleProcessor");
				FuncLayer = null;
				_omProtConnected = false;
			}
			System.GC.Collect();
			_logger.Debug("DataServerImpl._commServer_AllClientsDisconnected end");
		}
		internal IFunctionLayer FuncLayer {
			get {
				return _funcLayer;
			}
			// Before switching layers, the setter unhooks the previous one and disposes it. A
			// non-null value must expose non-null Comm and HermesComm, because their events are
			// subscribed.
			set {
				if (_funcLayer != null) {
					_funcLayer.Connected -= _omProt_Connected;
					_funcLayer.ErrorProvider -= _omProt_ErrorProvider;
					_funcLayer.Comm.ReceivedTelegram -= _omProt_ReceivedTelegram;
					_funcLayer.HermesComm.Received -= _hermesComm_Received;
					_funcLayer.Dispose();
				}
				_funcLayer = value;
				if (_funcLayer != null) {
					_funcLayer.Connected += _omProt_Connected;
					_funcLayer.ErrorProvider += _omProt_ErrorProvider;
					_funcLayer.Comm.ReceivedTelegram += _omProt_ReceivedTelegram;
					_funcLayer.HermesComm.Received += _hermesComm_Received;
				}
			}
		}
		private void _hermesComm_Received(object sender, GALVONIA.WelraNor.Utils.Hermes.CommandBlocksReceivedEventArgs e) {
			System.Diagnostics.Debug.WriteLine("DataServerImpl._hermesComm_Received - e=" + e.ToString());
			if (Received != null)
				Received(this, e);
		}
		/// <summary>
		/// Exceptions are reported through ErrorProvider, not thrown back to the function layer.
		/// </summary>
		private void _omProt_Connected(object sender, EventArgs e) {
			try {
				_logger.Debug("PlainSingleCOMMServerComm._omProt_Connected start");
				_omProtConnected = true;
				_commServer.SendConnectResponse("accepted", _currentRs232Port, _currentBaudRate);
				if (Connected != null)
					Connected(this, e);

				_logger.Info("Connection to the GALVONIA Network on COM {0} with {1} baud established", _currentRs232Port, _currentBaudRate);
				_logger.Debug("PlainSingleCOMMServerComm._omProt_Connected end");
			}
			catch(Exception ex) {
				_logger.Fatal("PlainSingleCOMMServerComm._omProt_Connected {0}", ex);
				if (ErrorProvider != null) 
					ErrorProvider(this, new ErrorProviderEventArgs(ex));
			}
		}
		/// <summary>
		/// Exceptions thrown by subscribers are logged and swallowed.
		/// </summary>
		private void _omProt_ErrorProvider(object sender, ErrorProviderEventArgs e) {
			try {
				_logger.Warn("PlainSingleCOMMServerComm._omProt_ErrorProvider: {0}",  e);
				if (ErrorProvider != null)
					ErrorProvider(this, e);
			}
			catch(Exception ex) {
				_logger.Fatal("PlainSingleCOMMServerComm._omProt_ErrorProvider {0}", ex);
			}
		}
		/// <summary>
		/// Local subscribers see the telegram first, then it is sent to the clients through the
		/// comm server.
		/// </summary>
		private void _omProt_ReceivedTelegram(object sender, ReceivedTelegramEventArgs e) {
			try {
				_logger.Debug("PlainSingleCOMMServerComm._omProt_ReceivedTelegram start", e);
				if (ReceivedTelegram != null)
					ReceivedTelegram(this, e);
				
				_commServer.Send(e.Telegram);

				_logger.Debug("PlainSingleCOMMServerComm._omProt_ReceivedTelegram end");
			}
			catch(Exception ex) {
				_logger.Fatal("PlainSingleCOMMServerComm._omProt_ReceivedTelegram {0}", ex);
				if (ErrorProvider != null) 
					ErrorProvider(this, new ErrorProviderEventArgs(ex));
			}
		}

		/// <summary>
		/// Does nothing beyond logging.
		/// </summary>
		private void _commServer_ShutDown(object sender, ShutDownEventArgs e)
		{
			_logger.Debug("DataServerImpl._commServer_ShutDown start");
			_logger.Debug("DataServerImpl._commServer_ShutDown end");
		}
		/// <summary>
		/// Also writes the port and baud rate into the shared _omConfig before creating the layer.
		/// Assigning FuncLayer disposes any earlier layer.
		/// </summary>
		internal void ConnectLocalOMNetwork(string RS232Port, GALVONIA_BaudRate baudRate) {
			_currentRs232Port = RS232Port;
			_currentBaudRate = baudRate.ToString();
			
			_omConfig.ComPort = RS232Port;
			_omConfig.BaudRate = baudRate;

			FuncLayer = WelraNor.FunctionLayer.FunctionLayerFactory.CreateFunctionLayer(_omConfig);
			FuncLayer.Start();
		}
		/// <summary>
		/// Does nothing when there is no layer or no Comm.
		/// </summary>
		public void Send(ITelegram tele)
		{
			if (FuncLayer != null && FuncLayer.Comm != null)
				FuncLayer.Comm.Send(tele);
		}
		
		/// <summary>
		/// Exceptions during teardown are logged and not rethrown, so SuppressFinalize still runs.
		/// </summary>
		public void Dispose()
		{
			try {
				if (_commServer != null)
				{
					if (_commServer is IDisposable)
						((IDisposable)_commServer).Dispose();
				}
					
				FuncLayer = null;
			}
			catch(Exception ex) {
				_logger.Fatal("DataServerImpl.Dispose {0}", ex);
			}
			
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Needs an existing function layer, because FuncLayer is used without a null check.
		/// </summary>
		public void Send(int receiverId, System.Collections.Generic.IEnumerable<GALVONIA.WelraNor.Utils.Hermes.RawCommandBlock> commandBlocks) {
			FuncLayer.HermesComm.Send(receiverId, commandBlocks);
		}
		/// <summary>
		/// Raised by _hermesComm_Received with the command blocks received from the function
		/// layer's HermesComm.
		/// </summary>
		public event EventHandler<GALVONIA.WelraNor.Utils.Hermes.CommandBlocksReceivedEventArgs> Received;
	}
}
