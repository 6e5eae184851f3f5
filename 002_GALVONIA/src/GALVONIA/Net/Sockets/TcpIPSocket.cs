/*
 * Wraps one TCP connection that is set up either as a listener accepting a single peer or as an
 * outbound client, and reports connection, incoming data and failures through events. A caller
 * first calls CreateServerSocket or CreateClientSocket and then OpenSocket, which starts an
 * asynchronous accept or connect; UseConnectedSocket instead adopts a socket that is already
 * connected. Once a connection exists it is held in _connectedSocket and a receive loop runs on a
 * 1024-byte buffer, with each completed receive raising the data events and posting the next one.
 * If a ControlInvoker was built from a control in the constructor, events are raised through it;
 * otherwise handlers run on the callback thread. Dispose shuts down and closes the held sockets
 * and is also reached from the finalizer.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Forms;

using NLog;

using GALVONIA.Windows.Forms;

namespace GALVONIA.Net.Sockets
{
    //internal class representing a tcpipsocket
    internal class TcpIPSocket: ICommChannel, ICommConnection
    {
        /// <summary>
        /// Set by CreateServerSocket (any address, given port) or CreateClientSocket (target
        /// address and port); OpenSocket passes it to BeginConnect.
        /// </summary>
        private IPEndPoint _endPoint;
        /// <summary>
        /// Handed to ReceivedData and ConnectionEstablished handlers, and attached to the error
        /// raised when no connected handler appears in time.
        /// </summary>
        private IIPRemoteInfo _remoteInfo;
        /// <summary>
        /// Non-null means a connection exists: setup methods then do nothing, and SendData, the
        /// receive loop and Dispose all work on it.
        /// </summary>
        private Socket _connectedSocket;
        /// <summary>
        /// Listening socket from CreateServerSocket; it stays open after a peer is accepted and is
        /// closed only by Dispose.
        /// </summary>
        private Socket _serverSocket;
        /// <summary>
        /// Outbound socket from CreateClientSocket; after a successful connect, _connectedSocket
        /// refers to this same object.
        /// </summary>
        private Socket _clientSocket;
        /// <summary>
        /// Only one receive is outstanding at a time, so receiveCallback copies the bytes out of
        /// this buffer before it posts the next receive.
        /// </summary>
        private byte[] _receiveBuffer = new byte[1024];
        /// <summary>
        /// Callback delegates are created anew before each Begin call and kept in these fields.
        /// </summary>
        private AsyncCallback _acceptCallback;
        private AsyncCallback _connectCallback;
        private AsyncCallback _sendDataCallback;
        private AsyncCallback _receiveCallback;
        /// <summary>
        /// Handle of the most recent receive posted by StartReceiving, connectCallback or
        /// receiveCallback.
        /// </summary>
        private IAsyncResult _asyncResultReceive;
        /// <summary>
        /// When set, every Rise method is called through ControlInvoker.Invoke; Dispose clears it,
        /// so later events call the Rise methods directly.
        /// </summary>
        private ControlInvoker _controlInvoker = null;
        /// <summary>
        /// Set only by StartReceiving, so a repeated call there does not post a second receive on
        /// the same buffer.
        /// </summary>
        private bool _isReceiving = false;
        /// <summary>
        /// Set once by Dispose; receiveCallback checks it first and then neither raises events nor
        /// posts another receive.
        /// </summary>
        private bool _disposed = false;
        /// <summary>
        /// SocketConnectedEvent and ConnectionEstablished both announce a connection, but
        /// RiseSocketConnectedEvent raises only the first that has handlers; ReceivedDataEvent and
        /// ReceivedData both receive every chunk.
        /// </summary>
        public event SocketConnected SocketConnectedEvent;
        public event ReceivedData ReceivedDataEvent;
        public event ConnectionError ConnectionErrorEvent;
        public event ReceivedDataEventHandler ReceivedData;
        public event ConnectionEventHandler ConnectionEstablished;
        /// <summary>
        /// The text logger writes payloads decoded with Encoding.Default and the bin logger writes
        /// them as hex; both check IsInfoEnabled first so the string is only built when it will be
        /// logged.
        /// </summary>
        private static Logger _socketLoggerText = LogManager.GetLogger("TCPSocketLogText");
        private static Logger _socketLoggerBin = LogManager.GetLogger("TCPSocketLogBin");

        #region contructors
        /// <summary>
        /// Without a control, events are raised on whichever thread completes the socket operation.
        /// </summary>
        public TcpIPSocket()
        {
            try
            {
            }
            catch(Exception ex)
            {
                System.Diagnostics.Debug.Assert(false, ex.Message);
            }
        }
        
        /// <summary>
        /// A null control gives the same behaviour as the parameterless constructor.
        /// </summary>
        public TcpIPSocket(System.Windows.Forms.Control control)
        {
            try
            {
                if(control != null)
                {
                    _controlInvoker = new ControlInvoker(control);
                }
            }
            catch(Exception ex)
            {
                System.Diagnostics.Debug.Assert(false, ex.Message);
            }
        }
        #endregion contructors

        #region internal members
        /// <summary>
        /// Adopts a socket that is already connected, records its remote info and starts the
        /// receive loop; the call is ignored once this instance has a connection, and no connected
        /// event is raised on this path.
        /// </summary>
        internal void UseConnectedSocket(Socket socket)
        {
            try
            {
                // lock(this) uses the same monitor as receiveCallback, which is marked
                // Synchronized, so adopting a socket cannot interleave with a receive completion.
                lock(this)
                {
                    if(_connectedSocket == null)
                    {
                        _remoteInfo = TCPFactory.CreateIPRemoteInfo(socket);
                        _connectedSocket = socket;
                        StartReceiving();
                    }
                }
            }
            catch(Exception ex)
            {
                System.Diagnostics.Debug.Assert(false, ex.Message);
            }
        }
        #endregion internal members

        /// <summary>
        /// Requires _connectedSocket to be set; the socket itself is the async state, so
        /// receiveCallback can end the receive and post the next one on it.
        /// </summary>
        private void StartReceiving()
        {
            if(_isReceiving == false)
            {
                _isReceiving = true;
                _receiveCallback = new AsyncCallback(receiveCallback);
                _asyncResultReceive = _connectedSocket.BeginReceive(_receiveBuffer, 0, _receiveBuffer.Length, SocketFlags.None, _receiveCallback, _connectedSocket);
            }
        }

        #region public members
        //method to create a tcpip server socket
        public void CreateServerSocket(int port)
        {
            try
            {
                lock(this)
                {
                    // One listener per instance: a second call, or a call after a connection
                    // exists, is ignored silently.
                    if(_connectedSocket == null && _serverSocket == null)
                    {
                        // IPAddress.Any binds the port on every local IPv4 interface.
                        _endPoint = new IPEndPoint(IPAddress.Any, port);
                        _remoteInfo = TCPFactory.CreateIPRemoteInfo();
                        _remoteInfo.Address = IPAddress.Any;
                        _remoteInfo.TcpPort = port;
                        Socket serverSocket = new Socket (AddressFamily.InterNetwork,SocketType.Stream ,ProtocolType.Tcp);
                        // If Bind or Listen fails, the new socket is closed and the exception
                        // rethrown, so _serverSocket is assigned only once a socket is listening;
                        // the outer catch then reports the failure.
                        try
                        {
                            serverSocket.Blocking = false;
                            serverSocket.Bind(_endPoint);
                            // Backlog of one pending connection; OpenSocket posts a single accept.
                            serverSocket.Listen(1);
                        }
                        catch
                        {
                            serverSocket.Close();
                            throw;
                        }
                        _serverSocket = serverSocket;
                    }
                }
            }
            catch(SocketException sEx)
            {
                // Socket errors are reported with the exception attached, through the invoker when
                // there is one.
                if(_controlInvoker != null)
                {
                    _controlInvoker.Invoke(new MethodCallInvoker(RiseConnectionErrorEvent), new object[]{this, new ConnectionErrorEventArgs(sEx)});
                }
                else
                {
                    RiseConnectionErrorEvent(new object[]{this, new ConnectionErrorEventArgs(sEx)});
                }
            }
            catch(Exception)
            {
                // Other failures are reported with null event args, which RiseConnectionErrorEvent
                // passes to handlers as null.
                if(_controlInvoker != null)
                {
                    _controlInvoker.Invoke(new MethodCallInvoker(RiseConnectionErrorEvent), new object[]{this, null});
                }
                else
                {
                    RiseConnectionErrorEvent(new object[]{this, null});
                }
            }
        }

        //method to create a tcpip client socket
        public void CreateClientSocket(IPAddress Address, int port)
        {
            try
            {
                lock(this)
                {
                    // Guard against replacing an existing client or connection; repeated calls are
                    // ignored.
                    if(_connectedSocket == null && _clientSocket == null)
                    {
                        _endPoint = new IPEndPoint(Address, port);
                        _remoteInfo = TCPFactory.CreateIPRemoteInfo();
                        _remoteInfo.Address = Address;
                        _remoteInfo.TcpPort = port;
                        // Only the socket is created here; the connect itself starts in
                        // OpenSocket.
                        _clientSocket = new Socket (AddressFamily.InterNetwork,SocketType.Stream ,ProtocolType.Tcp);
                        _clientSocket.Blocking = false;
                    }
                }
            }
            catch(SocketException sEx)
            {
                if(_controlInvoker != null)
                {
                    _controlInvoker.Invoke(new MethodCallInvoker(RiseConnectionErrorEvent), new object[]{this, new ConnectionErrorEventArgs(sEx)});
                }
                else
                {
                    RiseConnectionErrorEvent(new object[]{this, new ConnectionErrorEventArgs(sEx)});
                }
            }
            catch(Exception ex)
            {
                System.Diagnostics.Debug.Assert(false, ex.Message);
            }
        }

        //open either client or server sockets
        public void OpenSocket()
        {
            // Call one of the Create methods first; when both a client and a server socket exist,
            // the client is used.
            try
            {
                lock(this)
                {
                    if(_connectedSocket == null)
                    {
                        //if the connectedsocket is null, open the client or server socket depending on which one is created
                        if(_clientSocket != null)
                        {
                            _connectCallback = new AsyncCallback(connectCallback);
                            // connectCallback receives the client socket as its async state and
                            // promotes it to _connectedSocket.
                            _clientSocket.BeginConnect(_endPoint, _connectCallback, _clientSocket);
                        }
                        else
                        {
                            _acceptCallback = new AsyncCallback(acceptResult);
                            // Only one accept is posted; acceptResult does not post another, so
                            // this listener serves one peer per OpenSocket call.
                            _serverSocket.BeginAccept(_acceptCallback, _serverSocket);
                        }
                    }
                }
            }
            catch(SocketException sEx)
            {
                if(_controlInvoker != null)
                {
                    _controlInvoker.Invoke(new MethodCallInvoker(RiseConnectionErrorEvent), new object[]{this, new ConnectionErrorEventArgs(sEx)});
                }
                else
                {
                    RiseConnectionErrorEvent(new object[]{this, new ConnectionErrorEventArgs(sEx)});
                }
            }
            catch(Exception ex)
            {
                System.Diagnostics.Debug.Assert(false, ex.Message);
            }
        }
        
        //send data to either the client or the server socket
        public void SendData(byte[] dataToSend)
        {
            try
            {                
                // The send is asynchronous and is finished in sendData; the payload is logged
                // right after BeginSend is posted, before the send completes.
                if(this._connectedSocket.Connected)
                {
                    _sendDataCallback = new AsyncCallback(sendData);
                    _connectedSocket.BeginSend(dataToSend, 0, dataToSend.Length, SocketFlags.None, _sendDataCallback, _connectedSocket);
                    if (_socketLoggerBin.IsInfoEnabled) _socketLoggerBin.Info("TcpIPSocket.SendData: " + GetHexString(dataToSend));
                    if (_socketLoggerText.IsInfoEnabled) _socketLoggerText.Info("TcpIPSocket.SendData: " + Encoding.Default.GetString(dataToSend, 0, dataToSend.Length));
                }
                else
                {
                    // When not connected, a SocketException with code 10057 is raised straight to
                    // ConnectionErrorEvent on the caller's thread, without the invoker.
                    SocketException sEx = new SocketException(10057);
                    ConnectionErrorEventArgs cEvtArgs = new ConnectionErrorEventArgs(sEx);
                    this.ConnectionErrorEvent(this, cEvtArgs);
                }
            }
            catch(SocketException sEx)
            {
                // Errors thrown while posting the send go directly to ConnectionErrorEvent on the
                // caller's thread, and only if it has handlers.
                ConnectionErrorEventArgs ce = new ConnectionErrorEventArgs(sEx);
                if(ConnectionErrorEvent != null)
                    ConnectionErrorEvent(this, ce);
            }
            catch(Exception ex)
            {
                System.Diagnostics.Debug.Assert(false, "An error occured in TcpIPSocket.SendData: " + ex.Message);
            }
        }

        /// <summary>
        /// Each byte becomes uppercase hex without zero padding, followed by a space; for example
        /// {0x0A, 0xFF} gives "A FF ". The capacity of three characters per byte fits the longest
        /// case.
        /// </summary>
        private static string GetHexString(byte[] dataToDecode)
        {
            StringBuilder sb = new StringBuilder(dataToDecode.Length * 3);
            for (int i = 0; i < dataToDecode.Length; i++)
            {
                sb.Append(dataToDecode[i].ToString("X"));
                sb.Append(' ');
            }
            return sb.ToString();
        }
        #endregion public members

        #region private delegates
        /// <summary>
        /// Completion of BeginSend; errors from EndSend go directly to ConnectionErrorEvent without
        /// the invoker.
        /// </summary>
        private void sendData(IAsyncResult myResult)
        {
            try
            {
                if(myResult.IsCompleted)
                {
                    if(_connectedSocket != null)
                        this._connectedSocket.EndSend(myResult);
                }
            }
            catch(SocketException sEx)
            {
                ConnectionErrorEventArgs ce = new ConnectionErrorEventArgs(sEx);
                if(ConnectionErrorEvent != null)
					ConnectionErrorEvent(this, ce);
            }
            catch(Exception ex)
            {
                System.Diagnostics.Debug.Assert(false, "An error occured in TcpIPSocket.sendData: " + ex.Message);
            }
        }
        /// <summary>
        /// Completion of BeginConnect: on success it stores the socket, raises the connected event
        /// and posts the first receive; otherwise it reports an error with code 10060.
        /// </summary>
        private void connectCallback(IAsyncResult ar)
        {
            try
            {
                if(ar != null)
                {
                    // The async state is the client socket, so once connected _connectedSocket
                    // and _clientSocket refer to the same Socket.
                    Socket socket = (Socket)ar.AsyncState;
                    if(socket!= null)
                    {
                        // Connected is checked before EndConnect, so a failed attempt goes to the
                        // error branch and EndConnect is not called for it.
                        if(socket.Connected)
                        {
                            _connectedSocket = socket;
                            _connectedSocket.EndConnect(ar);
                            // A handler exception is only written to debug output, so the receive
                            // loop still starts after a faulty connected handler.
                            try
                            {
                                if(_controlInvoker != null)
                                {
                                    _controlInvoker.Invoke(new MethodCallInvoker(RiseSocketConnectedEvent), new object[]{});
                                }
                                else
                                {
                                    RiseSocketConnectedEvent(new object[]{});
                                }
                            }
                            catch(Exception pEx)
                            {
                                System.Diagnostics.Debug.WriteLine("TcpIPSocket_connectCallback: SocketConnectedEvent() exception occured:" + pEx.Message);
                            }
                            _receiveCallback = new AsyncCallback(receiveCallback);
                            // Posted directly rather than through StartReceiving, so _isReceiving
                            // stays unchanged on this path.
                            _asyncResultReceive = _connectedSocket.BeginReceive(_receiveBuffer, 0,_receiveBuffer.Length,SocketFlags.None,_receiveCallback,this._connectedSocket);
                        }
                        else
                        {
                            if(ConnectionErrorEvent != null)
                            {
                                if(_controlInvoker != null)
                                {
                                    _controlInvoker.Invoke(new MethodCallInvoker(RiseConnectionErrorEvent), new object[]{this, new ConnectionErrorEventArgs(new SocketException(10060))});
                                }
                                else
                                {
                                    RiseConnectionErrorEvent(new object[]{this, new ConnectionErrorEventArgs(new SocketException(10060))});
                                }
                            }
                            else
                            {
                                // With no error handlers, the exception is caught by the
                                // SocketException catch below and passed to
                                // RiseConnectionErrorEvent.
                                throw(new SocketException(10060));
                            }
                        }
                    }
                }
            }
            catch(SocketException sEx)
            {
                ConnectionErrorEventArgs ce = new ConnectionErrorEventArgs(sEx);
                if(_controlInvoker != null)
                {
                    _controlInvoker.Invoke(new MethodCallInvoker(RiseConnectionErrorEvent), new object[]{this, ce});
                }
                else
                {
                    RiseConnectionErrorEvent(new object[]{this, ce});
                }
            }
            catch(Exception ex)
            {
                System.Diagnostics.Debug.Assert(false, ex.Message);
            }
        }
        
        /// <summary>
        /// Completion of BeginAccept: EndAccept returns the socket for the new peer, which becomes
        /// _connectedSocket; the listener itself stays in _serverSocket.
        /// </summary>
        private void acceptResult(IAsyncResult myResult)
        {
            try
            {   
                if(myResult.IsCompleted)//if the serversocket is ready to accept data
                {
                    if(_serverSocket != null)
                    {
                        _connectedSocket = _serverSocket.EndAccept(myResult);
                        // As in connectCallback, a connected-handler exception is caught here so
                        // the receive loop still starts.
                        try
                        {
                            if(_controlInvoker != null)
                            {
                                _controlInvoker.Invoke(new MethodCallInvoker(RiseSocketConnectedEvent), new object[]{});
                            }
                            else
                            {
                                RiseSocketConnectedEvent(new object[]{});
                            }
                        }
                        catch(Exception pEx)
                        {
                            System.Diagnostics.Trace.Assert(false, pEx.Message);
                        }
                        _receiveCallback = new AsyncCallback(receiveCallback);
                        _connectedSocket.BeginReceive(_receiveBuffer,0,_receiveBuffer.Length,SocketFlags.None,_receiveCallback,this._connectedSocket);
                    }
                }
            }
            catch(Exception ex)
            {
                // Failures in accepting only trigger an assert; this callback raises no
                // ConnectionErrorEvent.
                System.Diagnostics.Debug.Assert(false, ex.Message);
            }
        }
        
        /// <summary>
        /// Synchronized locks on the instance, so receive completions and the lock(this) blocks in
        /// the setup methods run one at a time, including for the whole time the data events run.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void receiveCallback(IAsyncResult myResult)
        {
            try
            {
                // After Dispose the completion is dropped: no event is raised and no new receive
                // is posted.
                if(_disposed == false)
                {
                    if(myResult != null)
                    {
                        Socket socketReceive = (Socket)myResult.AsyncState ;
                        // EndReceive returns the byte count; zero means the peer closed the
                        // connection.
                        int receivedDataLength = socketReceive.EndReceive(myResult);
                        if(receivedDataLength > 0)
                        {
                            // Copy recevied data
                            byte[] receivedData = new byte[receivedDataLength];
                            System.Buffer.BlockCopy(_receiveBuffer, 0, receivedData, 0, receivedDataLength);

                            // raise receive event
                            if(_controlInvoker != null)
                            {
                                _controlInvoker.Invoke(new MethodCallInvoker(RiseReceivedDataEvent), new object[]{receivedData});
                            }
                            else
                            {
                                RiseReceivedDataEvent(new object[]{receivedData});
                            }

                            // clear buffer
                            _receiveBuffer = null;
                            _receiveBuffer = new byte[1024];
                            _receiveCallback = new AsyncCallback(receiveCallback);
                            _asyncResultReceive = socketReceive.BeginReceive(_receiveBuffer, 0,_receiveBuffer.Length,SocketFlags.None,_receiveCallback,(Socket)myResult.AsyncState);
                        }
                        else
                        {
                            // A zero-byte read ends the loop: an error with code 10054 is raised
                            // and no further receive is posted. Handler exceptions here go to
                            // Trace.Assert.
                            SocketException sEx = new SocketException(10054);
                            ConnectionErrorEventArgs ce = new ConnectionErrorEventArgs(sEx);
                            try
                            {
                                if(_controlInvoker != null)
                                {
                                    _controlInvoker.Invoke(new MethodCallInvoker(RiseConnectionErrorEvent), new object[]{this, ce});
                                }
                                else
                                {
                                    RiseConnectionErrorEvent(new object[]{this, ce});
                                }
                            }
                            catch(Exception ex)
                            {
                                System.Diagnostics.Trace.Assert(false, ex.Message);
                            }
                        }
                    }
                    else
                    {
                        // A null result is reported the same way as a closed connection.
                        SocketException sEx = new SocketException(10054);
                        ConnectionErrorEventArgs ce = new ConnectionErrorEventArgs(sEx);
                        try
                        {
                            if(_controlInvoker != null)
                            {
                                _controlInvoker.Invoke(new MethodCallInvoker(RiseConnectionErrorEvent), new object[]{this, ce});
                            }
                            else
                            {
                                RiseConnectionErrorEvent(new object[]{this, ce});
                            }
                        }
                        catch(Exception ex)
                        {
                            System.Diagnostics.Trace.Assert(false, ex.Message);
                        }
                    }
                }
            }
            catch(ObjectDisposedException odEx)
            {
                // Closing the socket in Dispose while a receive is pending makes EndReceive throw
                // this; the callback returns without raising any event.
                System.Diagnostics.Debug.WriteLine("TcpIPSocket.receiveCallback: " + odEx.Message + "Object disposed.\r\n" + "This message is displayed if the socket is allready disposed and a receiveCallback was pending.");
                return;
            }
            catch(SocketException sEx)
            {
                // Any other socket error is reported with its exception, and the receive loop ends
                // because nothing is re-posted.
                ConnectionErrorEventArgs ce = new ConnectionErrorEventArgs(sEx);
                if(_controlInvoker != null)
                {
                    _controlInvoker.Invoke(new MethodCallInvoker(RiseConnectionErrorEvent), new object[]{this, ce});
                }
                else
                {
                    RiseConnectionErrorEvent(new object[]{this, ce});
                }
            }
            catch(Exception ex)
            {
                System.Diagnostics.Debug.Assert(false, ex.Message);
            }
        }
        #endregion private delegates

        #region private destructore
        //private method to handle the destruction/temination of the socket
        private void RiseConnectionErrorEvent(object[] o)
        {
            try
            {
                if(o[1] != null)
                {
                    if(ConnectionErrorEvent != null)
                        ConnectionErrorEvent(o[0], (ConnectionErrorEventArgs)o[1]);
                }
                else
                {
                    if(ConnectionErrorEvent != null)
                        ConnectionErrorEvent(o[0], null);
                }                
            }
            catch(Exception ex)
            {
                System.Diagnostics.Debug.Assert(false, "TcpIPSocket.RiseConnectionErrorEvent: " + ex.Message);
            }
        }

        /// <summary>
        /// o[0] is the copied byte array; it is logged and then passed to both data events.
        /// </summary>
        private void RiseReceivedDataEvent(object[] o)
        {
            try
            {
                byte[] dataReceived = (byte[])o[0];
                if (_socketLoggerBin.IsInfoEnabled) _socketLoggerBin.Info("TcpIPSocket.RiseReceivedDataEvent: " + GetHexString(dataReceived));
                if (_socketLoggerText.IsInfoEnabled) _socketLoggerText.Info("TcpIPSocket.RiseReceivedDataEvent: " + Encoding.Default.GetString(dataReceived, 0, dataReceived.Length));

                // wait, if noone is listening
                int i = Environment.TickCount;
                // Waits up to 500 times 10 ms, about 5 seconds, for either data event to get a
                // handler; if none appears the chunk is dropped. When called from receiveCallback
                // the instance lock is held during the wait.
                for(int j=0; j<500; ++j)
                {
                    if(this.ReceivedData == null && ReceivedDataEvent == null)
                        System.Threading.Thread.Sleep(10);
                    else
                        break;
                }
                i = Environment.TickCount - i;
                
                // rise events
                if(this.ReceivedData != null)
                {
                    // Both events get the same array instance; ReceivedData also gets _remoteInfo.
                    ReceivedData(this, new ReceivedDataEventArgs(_remoteInfo, dataReceived));
                }
                if(ReceivedDataEvent != null)
                {
                    ReceivedDataEvent(dataReceived);
                }
            }
            catch(Exception ex)
            {
                System.Diagnostics.Trace.Assert(
                    false,
                    "TcpIPSocket.RiseReceivedDataEvent: An unhandled exception occured in the ReceivedData eventhandler.",
                    "\r\nType:\t\t\t\t" + ex +
                    "\r\nMessage:\t\t\t" + ex.Message +
                    "\r\nInnerException:\t" + ex.InnerException +
                    "\r\nInnerMessage:\t\t" + (ex.InnerException != null ? ex.InnerException.Message : null)
                );
            }
        }

        /// <summary>
        /// Not raised for sockets adopted through UseConnectedSocket, since those paths create no
        /// client or server socket.
        /// </summary>
        private void RiseSocketConnectedEvent(object[] o)
        {
            try
            {
                if(_clientSocket != null || _serverSocket != null)
                {
                    // wait for eventhandler. If waiting to long, release the reserved resources.
                    int i = 0;
                    // Up to three tries 500 ms apart, about 1.5 seconds in all; only the first
                    // event found with handlers is raised, SocketConnectedEvent taking precedence.
                    for(i=0; i < 3; ++i)
                    {
                        if(SocketConnectedEvent != null)
                        {
                            SocketConnectedEvent();
                            break;
                        }
                        if(ConnectionEstablished != null)
                        {
                            ConnectionEstablished(this, new ConnectionEventArgs(_remoteInfo));
                            break;
                        }
                        System.Threading.Thread.Sleep(500);
                    }
                    // i reaches 3 only when the loop ran out without a break, i.e. no connected
                    // handler ever appeared; then an error with code 0 and the remote info is
                    // raised.
                    if(i == 3)
                    {
                        ConnectionErrorEventArgs cea = new ConnectionErrorEventArgs(new SocketException(0));
                        cea.RemoteInfo = _remoteInfo;
                        if(ConnectionErrorEvent != null)
                        {
                            ConnectionErrorEvent(this, cea);
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                System.Diagnostics.Debug.Assert(false, "TcpIPSocket.RiseSocketConnectedEvent: " + ex.Message);
            }
        }

        /// <summary>
        /// Runs only once because of _disposed. The invoker is cleared first, then the connected,
        /// server and client sockets are each shut down and closed in turn, with exceptions written
        /// to debug output and not rethrown.
        /// </summary>
        public void Dispose()
        {
            if(_disposed == false)
            {
                _disposed = true;
                _controlInvoker = null;

                if(_connectedSocket != null)
                {
                    try
                    {
                        if(_connectedSocket.Connected)
                        {
                            _connectedSocket.Shutdown(SocketShutdown.Both);
                        }
                    }
                    catch(Exception ex)
                    {
                        System.Diagnostics.Debug.WriteLine("Exception occured: GALVONIA.NET.Sockets.TcpIPSocket.Dispose; (shutdown) ex=" + ex.ToString());
                    }
                    try
                    {
                        _connectedSocket.Close();
                    }
                    catch(Exception ex)
                    {
                        System.Diagnostics.Debug.WriteLine("Exception occured: GALVONIA.NET.Sockets.TcpIPSocket.Dispose; (close) ex=" + ex.ToString());
                    }
                    // For a client connection _connectedSocket and _clientSocket are the same
                    // object, so by the time the client branch runs that socket has already been
                    // closed here.
                    _connectedSocket = null;
                }
                if(_serverSocket != null)
                {
                    try
                    {
                        if(_serverSocket.Connected)
                        {
                            _serverSocket.Shutdown(System.Net.Sockets.SocketShutdown.Both);
                        }
                        _serverSocket.Close();
                    }
                    catch(Exception ex)
                    {
                        System.Diagnostics.Debug.WriteLine("Exception occured: GALVONIA.NET.Sockets.TcpIPSocket.Dispose; ex=" + ex.ToString());
                    }
                    _serverSocket = null;
                }
                if(_clientSocket != null)
                {
                    if(_clientSocket.Connected)
                    {
                        try
                        {
                            _clientSocket.Shutdown(System.Net.Sockets.SocketShutdown.Both);
                        }
                        catch
                        {}
                        _clientSocket.Close();
                    }
                    _clientSocket = null;
                }

                // Dispose has already released everything, so the finalizer is not needed after an
                // explicit call.
                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// Finalizer path; the _disposed flag keeps it from repeating work already done by an
        /// explicit Dispose.
        /// </summary>
        ~TcpIPSocket()
        {
            Dispose();
        }
        #endregion private destructore
    }
}
