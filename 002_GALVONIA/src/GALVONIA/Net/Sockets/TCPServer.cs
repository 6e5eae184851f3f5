/*
 * Accepts TCP connections on one port across all local interfaces, optionally filtered by an
 * allow-list of client addresses, and keeps one TCPClient channel per remote endpoint in a
 * Hashtable. Listen starts a background thread running ListeningLoop. That loop polls the
 * listener, refuses peers that are not allowed, replaces any channel already stored under the same
 * remote info, raises ConnectionEstablished and then passes the socket to the new channel.
 * SendData writes to every stored channel, while Shutdown and Dispose close the channels and empty
 * the table. The ShutDown and ConnectionError events of a channel remove its entry, and every read
 * or change of the table happens while holding a lock on it.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Collections;
using NLog;

namespace GALVONIA.Net.Sockets
{
	/// <summary>
	/// TCPServer listens for incoming TCP connections and manages the accepted client sockets.
	/// </summary>
	internal class TCPServer: ITCPServer
	{
		private static Logger _logger = LogManager.GetLogger("GALVONIA.Net.Sockets.TCPServer");
		/// <summary>
		/// Shared by all instances. Fatal and warning errors are sent through it as
		/// MessageEventArgs in addition to being logged.
		/// </summary>
		private static IMessageTransmitter _messageTransmitter = GALVONIA.GalvoniaFactory.GetGlobalMessageTransmitter();
		/// <summary>
		/// Non-null only while a listening thread uses it. The finally block of ListeningLoop stops
		/// it and sets it back to null, which lets Listen start again.
		/// </summary>
		protected TcpListener _listener=null;
		/// <summary>
		/// Null accepts every client; see IPAddressValidation.
		/// </summary>
		private IPAddress[] _allowedClients = null;
		private int _tcpPort=0;
		private bool _isListening=false;
		private bool _disposed=false;
		/// <summary>
		/// Keyed by the IIPRemoteInfo built from each accepted socket, with that socket's TCPClient
		/// channel as the value. Dispose sets it to null, so every user checks for null first.
		/// </summary>
		private Hashtable _activeConnections = new Hashtable();
		#region event definition
		//define event
		public event ConnectionEventHandler ConnectionEstablished;
		#endregion event definition 

		/// <summary>
		/// constructor
		/// </summary>
		public TCPServer()
		{}
		/// <summary>
		/// destructor
		/// </summary>
		~TCPServer()
		{
			// A finalizer call after an explicit Dispose does nothing, because the _disposed flag
			// is already set.
			Dispose();
		}
		/// <summary>
		/// Listen: Start to listening IP connections
		/// </summary>
		public void Listen(int tcpPort)
		{
			// Passes no allow-list, so connections from any address are accepted.
			Listen(tcpPort, null);
		}
		/// <summary>
		/// Listen: Start to listening IP connections
		/// </summary>
		[MethodImplAttribute(MethodImplOptions.Synchronized)]
		public void Listen(int tcpPort, IPAddress[] allowedClients)
		{
			try
			{
				_logger.Debug("Listen (Port, IPAddress[]) start");
				// A call made while already listening is ignored, including the new port and
				// allow-list it passes.
				if(_listener==null && !_isListening)
				{
					// Set before the thread starts so that the loop's while conditions are true
					// when it begins.
					_isListening = true;
					_allowedClients = allowedClients;
					_tcpPort = tcpPort;
					//set connection for listening local port
					_listener = new TcpListener(IPAddress.Any, _tcpPort);
					// Listen returns at once. _listener.Start() runs on the new thread, so a
					// failure to bind the port is reported by the loop's catch block and not by
					// the one here.
					Thread newL = new Thread(new ThreadStart(ListeningLoop));
					newL.Start();
				}
				_logger.Debug("Listen (Port, IPAddress[]) end");
			}
			catch(Exception ex)
			{
				_logger.FatalException("Listen Exception", ex);
				_messageTransmitter.RiseMessage(this,new MessageEventArgs(ex,"TCPServer.Listen: ",MessageEventArgs.MessageLevel.FATAL));
			}
		}
		/// <summary>
		/// ListeningLoop: looping and wait for pending request
		/// </summary>
		[MethodImplAttribute(MethodImplOptions.Synchronized)]
		private void ListeningLoop()
		{
			_logger.Debug("ListenLoop start");
			Socket client = null;
			bool isWaiting;
			try
			{
				_listener.Start();
				TcpListener lockListener;
				// Runs until Shutdown or Dispose clears _isListening, or until _listener becomes
				// null.
				while (_isListening && _listener != null)
				{
					client=null;
					isWaiting = true;
					// Checks Pending every 250 ms instead of blocking in AcceptSocket. Clearing
					// _isListening therefore ends the wait within about a quarter of a second.
					while(isWaiting && _isListening)
					{
						if (_listener != null)
						{
							lockListener = _listener;
							// Copies _listener to a local and locks that, so the lock object stays
							// the same even if the field changes. The finally block locks the same
							// way around Stop.
							lock(lockListener)
							{
								if (_listener.Pending()) 
								{
									client = _listener.AcceptSocket();
									isWaiting = false;
								}
								else {
									isWaiting = true;
								}
							}
							if (isWaiting)
							{
								Thread.Sleep(250);
							}
							else
							{
								break;
							}
						}
						else
						{
							break;
						}
					}
					//Incoming connections
					if(client != null)
					{
						IPEndPoint rIPEndPoint = (IPEndPoint) client.RemoteEndPoint;
						if(IPAddressValidation(_allowedClients, rIPEndPoint.Address))
						{
							_logger.Debug("ListenLoop:\r\nAccepted connection to " + rIPEndPoint.Address.ToString());
							IIPRemoteInfo rIP = TCPFactory.CreateIPRemoteInfo(client);
							if(_activeConnections != null)
							{
								TCPClient ipSocket = new TCPClient();
								lock(_activeConnections)
								{
									//remove an old connection if it exist
									if(_activeConnections.ContainsKey(rIP))
									{
										IClientCommChannel oldSocket = (IClientCommChannel)_activeConnections[rIP];
										if(oldSocket!=null)
										{
											oldSocket.ShutdownChannel();
											this.RemoveSocketEvents(oldSocket);
											oldSocket = null;
										}
										_activeConnections.Remove(rIP);
									}
									//add a new client socket client
									_activeConnections.Add(rIP, ipSocket);
									this.AddSocketEvents(ipSocket);
								}
								//rise a connecting Event
								if(ipSocket!=null)
								{
									// The event fires before UseConnectedSocket, so subscribers
									// receive the channel before it is given the socket.
									this.RiseConnectionEstablishedEvent(this, new ConnectionEventArgs(ipSocket,rIP));
									//pass the open and connect socket to the receiving class
									ipSocket.UseConnectedSocket(client);
								}
							}
						}
						else
						{
							_logger.Debug("ListenLoop:\r\nDenial request from " + rIPEndPoint.Address.ToString());
							// For a refused peer, both directions are shut down first. The loop
							// then waits up to 60 × 50 ms = 3 s, stopping early once _isListening
							// turns false, and closes the socket.
							client.Shutdown(SocketShutdown.Both);
							//wait for 3 sec for the closing socket and again close it
							for(int i=0;i<60;i++)
							{
								Thread.Sleep(50);
								//is shut down
								if(!_isListening)
									break;
							}
							client.Close();
							client = null;
						}
					}
				}
				_logger.Debug("ListenLoop end");
			}
			catch(Exception ex)
			{
				// Any exception ends the loop and the thread. The finally block below then
				// releases the listener, so Listen can be called again.
				_logger.FatalException("ListenLoop: \r\nException: "+ex.Message,ex);
				_messageTransmitter.RiseMessage(this, new MessageEventArgs(ex,"TCPServer.ListeningLoop: ",MessageEventArgs.MessageLevel.FATAL));
			}
			finally
			{
				if (_listener!=null)
				{
					TcpListener lockList = _listener;
					lock(lockList)
						_listener.Stop();
					_listener = null;
				}
				_logger.Debug("ListenLoop finally end");
			}
		}
		/// <summary>
		/// IPAddressValidation: Look to allow this client or not
		/// </summary>
		/// <param name="clientList"></param>
		/// <param name="address"></param>
		/// <returns></returns>
		private static bool IPAddressValidation(IPAddress[] clientList, IPAddress address)
		{
			// A null list allows every address, while an empty array allows none.
			if(clientList == null)
				return true;
			else
			{
				bool allow = false;
				for(int i=0; i<clientList.Length; i++)
				{
					// Compares the numeric Address property of each IPAddress and stops at the
					// first match.
					if(clientList[i].Address == address.Address)
					{
						allow = true;
						break;
					}
				}
				return allow;
			}
		}
		/// <summary>
		/// Sends the same bytes to every stored channel while holding the table lock. If one
		/// channel throws, the error is logged and reported as WARNING, and the channels after it
		/// in the enumeration receive nothing.
		/// </summary>
		public void SendData(byte[] data)
		{
			try
			{
				if(_activeConnections!=null)
				{
					lock(_activeConnections)
					{
						IDictionaryEnumerator enumerator = _activeConnections.GetEnumerator();
						ICommChannel ipSocket = null;
						while(enumerator.MoveNext())
						{
							ipSocket = (ICommChannel)enumerator.Value;
							if(ipSocket != null) ipSocket.SendData(data);
						}
					}
				}
			}
			catch(Exception ex)
			{
				_logger.FatalException("SendData: \r\nException: "+ex.Message,ex);
				_messageTransmitter.RiseMessage(this, new MessageEventArgs(ex,"TCPServer.SendData: ",MessageEventArgs.MessageLevel.WARNING));
			}
		}
		/// <summary>
		/// Returns a new array holding each channel's ActiveConnection. The array is empty, never
		/// null, when there are no channels or after Dispose.
		/// </summary>
		public IRemoteInfo[] ActiveConnections
		{
			get
			{
				if(_activeConnections!=null)
				{
					lock(_activeConnections)
					{
						ArrayList activeCon = new ArrayList(_activeConnections.Count);
						IDictionaryEnumerator enumerator = _activeConnections.GetEnumerator();
						IClientCommChannel ipSocket = null;
						while(enumerator.MoveNext())
						{
							ipSocket = (IClientCommChannel)enumerator.Value;
							if(ipSocket != null) activeCon.Add(ipSocket.ActiveConnection); 
						}
						if(activeCon.Count>0)
						{
							IRemoteInfo[] retArr = new IRemoteInfo[activeCon.Count];
							for(int i=0; i<retArr.Length; i++) retArr[i] = (IRemoteInfo)activeCon[i];
							return retArr;
						}
						else
							return new IRemoteInfo[0];
					}
				}
				else
				{
					return new IRemoteInfo[0];
				}
			}
		}
		/// <summary>
		/// Stops the accept loop by clearing _isListening, then shuts down every channel. Only
		/// channels whose ShutdownChannel returns true are unhooked and removed; the rest stay in
		/// the table. Keys are collected first and removed after the enumeration ends, because a
		/// Hashtable cannot be changed while it is being enumerated.
		/// </summary>
		public void Shutdown()
		{
			try
			{
				_isListening = false;
				//wait for shutting down the clients
				if(_activeConnections!=null)
				{
					lock(_activeConnections)
					{
						ArrayList keys = new ArrayList(_activeConnections.Count);
						IDictionaryEnumerator enumerator = _activeConnections.GetEnumerator();
						IClientCommChannel ipSocket = null;
						while(enumerator.MoveNext())
						{
							ipSocket = (IClientCommChannel)enumerator.Value;
							if(ipSocket != null)
							{
								if(ipSocket.ShutdownChannel())
								{
									RemoveSocketEvents(ipSocket);
									keys.Add(enumerator.Key);
								}
							}
						}
						//distroy all the not used connections
						for(int i=0; i<keys.Count; i++) _activeConnections.Remove(keys[i]);
					}
				}
			}
			catch(Exception ex)
			{
				_logger.FatalException("Shutdown: \r\nException: "+ex.Message,ex);
			}
		}
		#region Dispose
		/// <summary>
		/// dispose method
		/// </summary>
		public void Dispose()
		{
			// Runs only once. After Shutdown, any channels still stored are unhooked, their
			// ActiveConnection values are removed from the table, and then the table and the
			// allow-list are dropped.
			if(!_disposed)
			{
				_disposed=true;
				Shutdown();
				_isListening = false;
				if(_activeConnections!=null)
				{
					lock(_activeConnections)
					{
						ArrayList keys = new ArrayList(_activeConnections.Count);
						IDictionaryEnumerator enumerator = _activeConnections.GetEnumerator();
						IClientCommChannel ipSocket = null;
						while(enumerator.MoveNext())
						{
							ipSocket = (IClientCommChannel)enumerator.Value;
							if(ipSocket != null)
							{
								RemoveSocketEvents(ipSocket);
								keys.Add(ipSocket.ActiveConnection);
							}
						}
						for(int i=0; i<keys.Count; i++) _activeConnections.Remove(keys[i]);
					}
					_activeConnections = null;
				}
				_allowedClients = null;
			}
		}
		#endregion Dispose

		#region private
		
		#region event handling
		private void AddSocketEvents(IClientCommChannel ipSocket)
		{
			try
			{
				if(ipSocket!=null)
				{
					// Subscribes to the channel's events so its table entry is removed when it
					// shuts down or its connection fails. RemoveSocketEvents undoes this.
					ipSocket.ShutDown += new GALVONIA.Net.Sockets.ShutDownEventHandler(ipSocket_ShutDown);
					ipSocket.ConnectionError += new ConnectionErrorEventHandler(ipSocket_ConnectionError);
				}
			}
			catch(Exception ex)
			{
				_logger.ErrorException("AddSocketEvents: \r\nException: "+ex.Message,ex);
			}
		}
		private void RemoveSocketEvents(IClientCommChannel ipSocket)
		{
			try
			{
				if(ipSocket!=null)
				{
					ipSocket.ShutDown -= new GALVONIA.Net.Sockets.ShutDownEventHandler(ipSocket_ShutDown);
					ipSocket.ConnectionError -= new ConnectionErrorEventHandler(ipSocket_ConnectionError);
				}
			}
			catch(Exception ex)
			{
				_logger.ErrorException("RemoveSocketEvents: \r\nException: "+ex.Message,ex);
			}
		}
		/// <summary>
		/// When a channel reports a connection error, removes the sender's entry, looked up by its
		/// ActiveConnection. A sender that is not in the table is ignored.
		/// </summary>
		private void ipSocket_ConnectionError(object sender, ConnectionErrorEventArgs e)
		{
			try
			{
				if(_activeConnections!=null)
				{
					lock(_activeConnections)
					{
						IClientCommChannel ipSocket = (IClientCommChannel) sender;
						if(_activeConnections.Contains(ipSocket.ActiveConnection))
						{
							_activeConnections.Remove(ipSocket.ActiveConnection);
						}
					}
				}
			}
			catch(Exception ex)
			{
				_logger.ErrorException("ipSocket_ConnectionError: \r\nException: "+ex.Message,ex);
			}
		}
		/// <summary>
		/// Removes the entry the same way as ipSocket_ConnectionError, triggered when the channel
		/// reports that it has shut down.
		/// </summary>
		private void ipSocket_ShutDown(object sender, GALVONIA.Net.Sockets.ShutDownEventArgs e)
		{
			try
			{
				if(_activeConnections!=null)
				{
					lock(_activeConnections)
					{
						IClientCommChannel ipSocket = (IClientCommChannel) sender;
						if(_activeConnections.Contains(ipSocket.ActiveConnection))
						{
							_activeConnections.Remove(ipSocket.ActiveConnection);
						}
					}
				}
			}
			catch(Exception ex)
			{
				_logger.ErrorException("ipSocket_ShutDown: \r\nException: "+ex.Message,ex);
			}
		}
		#endregion event handling
		#region define event triggers
		/// <summary>
		/// protected method so that an inherited class can override the trigger
		/// </summary>
		protected virtual void RiseConnectionEstablishedEvent(object sender, ConnectionEventArgs e)
		{
			// Subscribers run synchronously on the listening thread. An exception from a handler
			// is logged here, so ListeningLoop still goes on to call UseConnectedSocket.
			try
			{
				if(ConnectionEstablished != null)
				{
					ConnectionEstablished(sender, e);
				}
			}
			catch(Exception ex)
			{
				_logger.ErrorException("ipSocket_ShutDown: \r\nException: "+ex.Message,ex);
			}
		}
		#endregion define event triggers

		#endregion private
	}
}
