/*
 * Base for a TCP client whose traffic runs through a crypto channel. The constructor creates a TCP
 * client from the config's address and port and starts connecting. When the socket connects,
 * tcpClient_ConnectionEstablished wraps it in a crypto channel built from the config's crypto
 * settings and subscribes to its data, shutdown and error events. Subclasses handle received data
 * and shutting-down notices; shutdown and error notices clear the connected flag and are forwarded
 * to this object's own events. Dispose tears down whichever stage was reached: the crypto channel
 * if it exists, otherwise the pending TCP client.
 */
using System;
using System.Text;
using GALVONIA.Net.Sockets;
using GALVONIA.Security.Cryptography;
using System.Reflection;

namespace GALVONIA.WelraNor.DataLayer
{
    abstract class CommClient : IClientCommChannel, ICommChannel, IDisposable
    {
        /// <summary>
        /// The logger is named after the full name of the declaring type.
        /// </summary>
        private static NLog.Logger _logger = NLog.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType.FullName);
        IClientConfig _clientConfig;
        IClientCommChannel _clientCommChannel;

        #region Protected Properties
        protected IClientConfig ClientConfig
        {
            get { return _clientConfig; }
            set { _clientConfig = value; }
        }
        protected IClientCommChannel CommChannel
        {
            get { return _clientCommChannel; }
            set { _clientCommChannel = value; }
        }

        #endregion

        protected abstract void CommChannel_ReceivedData(object sender, ReceivedDataEventArgs e);
        protected abstract void CommChannel_ShuttingDown(object sender, ShuttingDownEventArgs e);

        private ITCPClient _tcpClient;
        /// <summary>
        /// _connected is set only by CommChannel_ConnectionEstablished and cleared by the shutdown
        /// and error handlers; ShutdownChannel depends on it. _socketConnected is set once the
        /// crypto channel has been built and subscribed.
        /// </summary>
        private bool _connected = false;
		private bool _socketConnected = false;
        /// <summary>
        /// Set by whichever Dispose branch runs first, so teardown happens once and a late socket
        /// connection builds no channel.
        /// </summary>
        private bool _disposed = false;
        public CommClient(IClientConfig config)
        {
            try
            {
                _logger.Debug("TcpDataClient TCP/IP connection start");
                ClientConfig = config;
                // Checked first so the config string is only built when info logging is on.
                if (_logger.IsInfoEnabled)
                {
                    StringBuilder builder = new StringBuilder(128);
                    builder.Append("Set up connection to RemoteServer: \r\n");
                    builder.Append(config.ToString());
                    _logger.Info(builder.ToString());
                }

                _tcpClient = TCPFactory.CreateTCPClient(config.RemoteAddress, config.RemotePort);
                // The handler is attached before Connect, so the connection event cannot fire
                // before anyone is listening.
                _tcpClient.ConnectionEstablished += new ConnectionEventHandler(tcpClient_ConnectionEstablished);
                _tcpClient.Connect();
                _logger.Debug("CommClient TCP/IP connection end");
            }
            catch (Exception e)
            {
				string text = "CommClient an exception occured during setup of the connection: The exception is thrown again! " + e.ToString();
                _logger.ErrorException(text,e);
                // "throw e" rethrows the same exception object but resets its stack trace to this
                // line; the log entry above still holds the original trace.
                throw e;
            }
        }

        void tcpClient_ConnectionEstablished(object sender, ConnectionEventArgs e)
        {
            try
            {
            	_logger.Debug("tcpClient_ConnectionEstablished: start");
				// Unsubscribing first makes the handler run once per client. If Dispose has
				// already run, the method returns without creating a channel.
				_tcpClient.ConnectionEstablished-=new ConnectionEventHandler(tcpClient_ConnectionEstablished);
				if (_disposed) return;
				    
            	// Only the config's crypto settings are offered to the channel. The four handlers
            	// attached here are the same ones Dispose detaches.
            	CommChannel = CryptographyFactory.CreateCryptoCommChannel(false, _tcpClient, new ICryptoSettings[]{ClientConfig.CryptoSettings});
            	CommChannel.ReceivedData += new ReceivedDataEventHandler(CommChannel_ReceivedData);
            	CommChannel.ShutDown += new ShutDownEventHandler(CommChannel_ShutDown);
            	CommChannel.ShuttingDown += new ShuttingDownEventHandler(CommChannel_ShuttingDown);
            	CommChannel.ConnectionError += new ConnectionErrorEventHandler(CommChannel_ConnectionError);
	
				_socketConnected = true;
            	_logger.Debug("tcpClient_ConnectionEstablished: end");
            }
            catch (Exception exc)
            {
                string text = "tcpClient_ConnectionEstablished: An exception occured. " + exc.ToString();
                // Exceptions are logged and swallowed, so _socketConnected stays false and
                // CommChannel may be null or only partly subscribed.
                _logger.ErrorException(text, exc);
                
            }
        }
        public bool ConnectionEstablished
        {
            get
            {
                return _connected;
            }
        }
		public bool SocketConnected
		{
			get
			{
				return _socketConnected;
			}
		}
        /// <summary>
        /// Marks the logical connection as up and records the remote info returned by
        /// ActiveConnection; overriders that skip the base call leave ConnectionEstablished false.
        /// </summary>
        protected virtual void CommChannel_ConnectionEstablished(object sender, ConnectionEventArgs e)
        {
            try
            {
                _logger.Debug("CommChannel_ConnectionEstablished start.");
                _connected = true;
                _remoteInfo = e.RemoteInfo;
                _logger.Debug("CommChannel_ConnectionEstablished end.");
            }
            catch (Exception exc)
            {
                string text = "An exception occured in CommChannel_ConnectionEstablished: " + exc.ToString();
                _logger.ErrorException(text, exc);
            }
        }
        protected virtual void CommChannel_ShutDown(object sender, ShutDownEventArgs e)
        {
            try
            {
                _logger.Debug("CommChannel_ShutDown start");

                // The flag is cleared before the event is forwarded, so ShutDown subscribers
                // already see ConnectionEstablished as false; their exceptions are logged and not
                // passed on.
                _connected = false;
                if (ShutDown != null)
                {
                    ShutDown(this, e);
                }
                _logger.Debug("CommChannel_ShutDown end");
            }
            catch(Exception exc)
            {
                string text = "An error occured in CommChannel_ShutDown " + exc.ToString();
                _logger.ErrorException(text, exc);
            }
        }
        protected virtual void CommChannel_ConnectionError(object sender, ConnectionErrorEventArgs e)
        {
            try
            {
                _logger.Debug("CommChannel_ConnectionError start");

                // As with shutdown, the flag is cleared before ConnectionError subscribers run.
                _connected = false;
                if (ConnectionError != null)
                {
                    ConnectionError(this, e);
                }
                _logger.Debug("CommChannel_ConnectionError end");
            }
            catch (Exception exc)
            {
                string text = "An error occured in CommChannel_ConnectionError " + exc.ToString();
                _logger.ErrorException(text, exc);
            }
        }

        public void Dispose()
        {
            try
            {
                _logger.Debug("Dispose start");
                if (CommChannel != null)
                {
                    // The lock and the _disposed check together ensure that concurrent or repeated
                    // calls unsubscribe and shut down the channel only once.
                    lock (CommChannel)
                    {
                        if (!_disposed)
                        {
                            _disposed = true;
                            _logger.Info("Shut down tcp channel");
                            CommChannel.ReceivedData -= new ReceivedDataEventHandler(CommChannel_ReceivedData);
                            CommChannel.ShutDown -= new ShutDownEventHandler(CommChannel_ShutDown);
                            CommChannel.ShuttingDown -= new ShuttingDownEventHandler(CommChannel_ShuttingDown);
                            CommChannel.ConnectionError -= new ConnectionErrorEventHandler(CommChannel_ConnectionError);
                            // ShutdownChannel runs before the channel is disposed and does nothing
                            // unless ConnectionEstablished is true.
                            ShutdownChannel();
                            CommChannel.Dispose();
                        }
                    }
                    // Nulling the channel makes later SendData calls throw. A later Dispose then
                    // takes the else branch, which _disposed skips.
                    CommChannel = null;
                }
                else if (_tcpClient != null && !_disposed)
                {
                    _disposed = true;
                    _tcpClient.ConnectionEstablished -= new ConnectionEventHandler(tcpClient_ConnectionEstablished);
                    IDisposable tcpClient = _tcpClient as IDisposable;
                    if (tcpClient != null) tcpClient.Dispose();
                }
                _logger.Debug("Dispose end");
            }
            catch (Exception exc)
            {
                string text = "Exception during disposing the CommChannel: " + exc.ToString();
                _logger.ErrorException(text, exc);
            }
        }

        public void SendData(byte[] data)
        {
            try
            {
                _logger.Debug("Send start");
                // The whole payload is hex-dumped, but only when info logging is enabled.
                if (_logger.IsInfoEnabled) _logger.Info("SendData: " + GALVONIA.Text.Convert.ToAsciiHex(data));
                // Throws NullReferenceException, logged and passed on below, if called before
                // connection or after Dispose.
                CommChannel.SendData(data);
                _logger.Debug("Send end");
            }
            catch (Exception exc)
            {
                string text = "An error occured in Send " + exc.ToString();
                _logger.ErrorException(text, exc);
                // A bare throw keeps the original stack trace, unlike the rethrow in the
                // constructor.
                throw;
            }
        }

        /// <summary>
        /// Raises ReceivedData to subscribers; exceptions from a subscriber are logged and not
        /// returned to the caller.
        /// </summary>
        protected virtual void OnCommChannelReceivedData(ReceivedDataEventArgs e)
        {
            try
            {
                _logger.Debug("OnCommChannelReceivedData start");
                if (ReceivedData != null)
                {
                    ReceivedData(this, e);
                }
                _logger.Debug("OnCommChannelReceivedData end");
            }
            catch (Exception exc)
            {
                string text = "An error occured in OnErrorProvider " + exc.ToString();
                _logger.ErrorException(text, exc);
            }
        }


		#region ICommChannel Members

		/// <summary>
		/// Stays null until CommChannel_ConnectionEstablished runs.
		/// </summary>
		private IRemoteInfo _remoteInfo;
		public IRemoteInfo ActiveConnection
		{
			get { return _remoteInfo; }
		}

		public event GALVONIA.Net.Sockets.ConnectionErrorEventHandler ConnectionError;


		public event GALVONIA.Net.Sockets.ShutDownEventHandler ShutDown;

		/// <summary>
		/// Returns false when the connection is not established, when there is no channel, or when
		/// the channel throws; otherwise it returns the channel's own result.
		/// </summary>
		public bool ShutdownChannel()
		{
            try
            {
                bool success = false;
                _logger.Debug("ShutdownChannel start");
                if (ConnectionEstablished)
                {
                    if (CommChannel != null) success = CommChannel.ShutdownChannel();
                    _logger.Debug("ShutdownChannel end");
                }
                return success;
            }
            catch (Exception exc)
            {
				_logger.Warn("CommClient.ShutdownChannel ex=" + exc.ToString());
				return false;
            }
		}

		public event GALVONIA.Net.Sockets.ShuttingDownEventHandler ShuttingDown;


		public event ReceivedDataEventHandler ReceivedData;

		#endregion
	}


}
