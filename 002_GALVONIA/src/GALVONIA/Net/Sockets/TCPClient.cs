/*
 * Runs the client side of a TCP connection by owning a TcpIPSocket, subscribing to its
 * connection-established, error and received-data events and re-raising each with this client as
 * sender. Outgoing bytes go straight to the socket when one exists; before that they are queued in
 * a byte list and sent in one block once UseConnectedSocket attaches a socket. Socket access is
 * serialized by locking on the socket object. Shutdown and disposal detach the handlers and
 * dispose the socket through CloseSocket, which also clears the field.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using NLog;

namespace GALVONIA.Net.Sockets
{
    /// <summary>
    /// <para>
    /// A TCP client part of the server-client model.
    /// The TCPClient class takes care of the entire client side communication needs including,
    /// Passphrases, Buffering and any connection negotiation.  
    /// </para>
    /// <para>
    /// You can also develop your own transport and override most of the methods or properties
    /// to make the TCPClient work with your model. TCPClient class implements the IClientCommChannel interface.
    /// </para>
    /// </summary>
    internal class TCPClient : ClientCommChannel, ITCPClient, IDisposable
    {
        #region CONSTRUCTORS and DESTRUCTOR
        /// <summary>
        /// Initialize a new instance of TCPClient with IPAddress and port.
        /// </summary>
        /// <param name="address"></param>
        /// <param name="port"></param>
        public TCPClient(IPAddress address, int port)
        {
            _remoteInfo = TCPFactory.CreateIPRemoteInfo(address, port);

            _tcpSocket = new TcpIPSocket();

            // Handlers are attached before the socket is created, so events it raises from then on
            // are forwarded.
            AddSocketEvents();

            _tcpSocket.CreateClientSocket(address, port);

        }//end of ctor TCPClient
        /// <summary>
        /// Ctor TCPClient with a connected socket.
        /// </summary>
        /// <param name="socket"></param>
        public TCPClient(Socket socket)
        {
            UseConnectedSocket(socket);
        }
        /// <summary>
        /// Leaves no socket, so SendData queues bytes until UseConnectedSocket supplies one.
        /// </summary>
        internal TCPClient()
        {
        }
        internal void UseConnectedSocket(Socket socket)
        {
            // An already set remote info is kept; only when none exists is it read from the
            // socket's remote endpoint.
            if (_remoteInfo == null)
                _remoteInfo = TCPFactory.CreateIPRemoteInfo(socket);

            _tcpSocket = new TcpIPSocket();

            AddSocketEvents();

            _tcpSocket.UseConnectedSocket(socket);

            // Flushes bytes queued before the socket existed as one send in their original order;
            // e.g. SendData({1,2}) then SendData({3}) yield one 3-byte send {1,2,3}.
            if (_startupSendBuffer.Count > 0)
            {
                byte[] buf = new byte[_startupSendBuffer.Count];

                _startupSendBuffer.CopyTo(buf, 0);

                SendData(buf);

                _startupSendBuffer = null;
            }
        }
        /// <summary>
        /// Dtor TCPClient
        /// </summary>
        ~TCPClient()
        {
            Dispose();
        }//end of dtor TCPClient
        #endregion
        #region FUNCTIONS


        private void AddSocketEvents()
        {
            if (_tcpSocket != null)
            {
                _tcpSocket.ConnectionEstablished += new ConnectionEventHandler(_tcpSocket_ConnectionEstablished);

                _tcpSocket.ConnectionErrorEvent += new ConnectionError(_tcpSocket_ConnectionErrorEvent);

                _tcpSocket.ReceivedData += new ReceivedDataEventHandler(_tcpSocket_ReceivedData);
            }
        }
        private void RemoveSocketEvents()
        {
            if (_tcpSocket != null)
            {
                // Removal with new delegates works because delegate equality compares target and
                // method, so these match the ones added in AddSocketEvents.
                _tcpSocket.ConnectionEstablished -= new ConnectionEventHandler(_tcpSocket_ConnectionEstablished);

                _tcpSocket.ConnectionErrorEvent -= new ConnectionError(_tcpSocket_ConnectionErrorEvent);

                _tcpSocket.ReceivedData -= new ReceivedDataEventHandler(_tcpSocket_ReceivedData);
            }
        }
        /// <summary>
        /// <para>
        /// Activate the Client Socket.
        /// </para>
        /// 
        /// </summary>
        public void Connect()
        {
            if (_tcpSocket != null)
            {
                // Locking on the socket serializes opening with SendData and CloseSocket, which
                // lock the same object.
                lock (_tcpSocket)
                {
                    _tcpSocket.OpenSocket();
                }
            }
        }

        public override bool ShutdownChannel()
        {
            bool ok = true;

            try
            {
                // _hasShutDown comes from the base class; events are detached and the socket
                // closed only when the base shutdown reports success.
                if (!_hasShutDown)
                {
                    ok = base.ShutdownChannel();

                    if (ok)
                    {
                        RemoveSocketEvents();

                        CloseSocket();
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions go to debug output and the current value of ok is returned, which is
                // still true if base.ShutdownChannel itself threw.
                System.Diagnostics.Debug.WriteLine(ex.Message);
            }

            return ok;
        }

        /// <summary>
        /// Synchronized locks on this instance; the socket lock additionally waits for any SendData
        /// or Connect in progress before disposing.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void CloseSocket()
        {
            if (_tcpSocket != null)
            {
                lock (_tcpSocket)
                {
                    _tcpSocket.Dispose();
                }

                _tcpSocket = null;
            }
        }

        public override void SendData(byte[] data)
        {
            if (_tcpSocket != null)
            {
                lock (_tcpSocket)
                {
                    _tcpSocket.SendData(data);
                }
            }
            else
            {
                // Without a socket, each byte is appended to the queue in order for
                // UseConnectedSocket to send.
                for (int n = 0; n < data.Length; ++n)
                {
                    _startupSendBuffer.AddLast(data[n]);
                }
            }

            _logger.Debug("TCPClient.SendData end");
        }
        public override void Dispose()
        {
            if (!_disposed)
            {
                // Set before any other step so a repeated call, such as from the finalizer,
                // returns at once.
                _disposed = true;

                RemoveSocketEvents();

                // When shutdown reports failure, a ShutDown event with reason "Disposed" is still
                // raised, and the socket is closed either way.
                if (!ShutdownChannel())
                    RiseShutDownEvent(this, new ShutDownEventArgs("Disposed", _remoteInfo));

                CloseSocket();

                _remoteInfo = null;
            }
        }
        #endregion
        #region	EVENTS
        public event ConnectionEventHandler ConnectionEstablished;
        #endregion
        #region  EVENT HANDLERS
        private void _tcpSocket_ConnectionErrorEvent(object sender, ConnectionErrorEventArgs e)
        {
            // Fills in this client's remote info so receivers know which endpoint failed.
            e.RemoteInfo = _remoteInfo;

            RiseConnectionErrorEvent(this, e);
        }

        private void _tcpSocket_ConnectionEstablished(object sender, ConnectionEventArgs e)
        {
            // Hands listeners this client as the channel instead of the inner socket.
            e.CommChannel = this;

            RiseConnectionEstablishedEvent(this, e);
        }

        private void RiseConnectionEstablishedEvent(object sender, ConnectionEventArgs e)
        {
            try
            {
                // An exception thrown by a handler is caught and reported through Trace.Assert
                // with its type, message and inner exception, so it does not propagate back into
                // the socket's event call.
                if (ConnectionEstablished != null)
                    ConnectionEstablished(sender, e);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.Assert(false, "TCPClient.RiseConnectionEstablished: An unhandled exception occured in the ConnectionEstablished eventhandler.",
                                                                        "\r\nType:\t\t\t\t" + ex.ToString() + "\r\n" +
                                                                        "Message:\t\t\t" + ex.Message + "\r\n" +
                                                                        "InnerException:\t" + ex.InnerException + "\r\n" +
                                                                        "InnerMessage:\t\t" + (ex.InnerException != null ? ex.InnerException.Message : ""));
            }
        }

        private void _tcpSocket_ReceivedData(object sender, ReceivedDataEventArgs e)
        {
            RiseReceivedDataEvent(this, e);
        }
        #endregion
        #region FIELDS
        private TcpIPSocket _tcpSocket;

        /// <summary>
        /// Bytes sent before a socket is attached; set to null once they have been flushed.
        /// </summary>
        private LinkedList<byte> _startupSendBuffer = new LinkedList<byte>();

        private bool _disposed = false;
        #endregion
        #region NLog Logger
        private static Logger _logger = LogManager.GetLogger("GALVONIA.Net.Sockets.TCPClient");
        #endregion
    }//end of class TCPClient
}
