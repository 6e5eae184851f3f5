using System;
using System.Net.Sockets;

namespace GALVONIA.Net.Sockets
{
    /// <summary>
    /// EventArgs wrapping a SocketException with an interpreted error code and message.
    /// </summary>
    internal class ConnectionErrorEventArgs : System.EventArgs
    {
        /// <summary>
        /// Ctor ConnectionErrorEventArgs as a wrapper for SocketException.
        /// </summary>
        /// <param name="occuredException"></param>
        public ConnectionErrorEventArgs(SocketException occuredException)
        {
            // ArgumentException if the socketException is null
            if (occuredException != null)
            {
                // The original exception is kept so callers can still read codes that have no
                // named value in SocketErrorCodes.
                _socketException = occuredException;

                try
                {
                    // Any ErrorCode value is stored in the enum as it is. A code with no named
                    // member, for example 10050, keeps its number and gets the default message.
                    _errorCode = (SocketErrorCodes)_socketException.ErrorCode;
                }
                catch
                {
                    // Value 0 falls through to the default "Unknown Error" message in
                    // InterpretErrorCode.
                    _errorCode = ConnectionErrorEventArgs.SocketErrorCodes.SOCKET_ERROR_UNKNOWN;
                }

                //create the error message
                InterpretErrorCode(_errorCode);
            }
            else
            {
                // A null exception is refused, so SocketException and ErrorCode are never read
                // from null.
                throw new ArgumentNullException();
            }
        }//end ctor ConnectionErrorEventArgs
        #region	 PUBLIC_DATATYPES
        /// <summary>
        /// Common socket errors.
        /// <list>
        ///		<item>SOCKET_ERROR_UNKNOWN						</item> 
        ///		<item>SOCKET_ERROR_CONNECTION_ABORTED			</item>
        ///		<item>SOCKET_ERROR_CONNECTION_RESET_BY_PEER	</item>
        ///		<item>SOCKET_ERROR_NOT_CONNECTED				</item>
        ///		<item>SOCKET_ERROR_CONNECTION_TIMED_OUT		</item>
        ///		<item>SOCKET_ERROR_CONNECTION_REFUSED			</item>
        /// </list>
        /// </summary>
        public enum SocketErrorCodes : int
        {
            /// <summary>
            /// Unknown error
            /// </summary>
            SOCKET_ERROR_UNKNOWN = 0,
            /// <summary>
            /// Other server end tunnel target.
            /// </summary>
            SOCKET_ERROR_TARGET_TUNNEL_USED = 10048,
            /// <summary>
            /// WSAECONNABORTED. 
            /// Software caused connection abort.
            /// An established connection was aborted by the software in your host computer,
            /// possibly due to a data transmission time-out or protocol error.
            /// </summary>
            SOCKET_ERROR_CONNECTION_ABORTED = 10053,
            /// <summary>
            /// Connection reset by peer.
            /// An existing connection was forcibly closed by the remote host.
            /// This normally results if the peer application on the remote
            /// host is suddenly stopped, the host is rebooted,
            /// the host or remote network interface is disabled, 
            /// or the remote host uses a hard close 
            /// (see setsockopt for more information on the SO_LINGER option on the remote socket).
            /// This error may also result if a connection was broken due to keep-alive activity 
            /// detecting a failure while one or more operations are in progress. 
            /// Operations that were in progress fail with WSAENETRESET. 
            /// Subsequent operations fail with WSAECONNRESET.
            /// </summary>
            SOCKET_ERROR_CONNECTION_RESET_BY_PEER = 10054,
            /// <summary>
            /// WSAENOTCONN: 
            /// Socket is not connected. 
            /// A request to send or receive data was disallowed because the socket is not connected
            /// and (when sending on a datagram socket using sendto) no address was supplied. 
            /// Any other type of operation might also return this error—for example, 
            /// setsockopt setting SO_KEEPALIVE if the connection has been reset.
            /// </summary>
            SOCKET_ERROR_NOT_CONNECTED = 10057,
            /// <summary>
            /// WSAETIMEDOUT: 
            /// Connection timed out.
            /// A connection attempt failed because the connected party
            /// did not properly respond after a period of time,
            /// or the established connection failed because the connected host has failed to respond.
            /// </summary>
            SOCKET_ERROR_CONNECTION_TIMED_OUT = 10060,
            /// <summary>
            /// WSAECONNREFUSED: 
            /// Connection refused. 
            /// No connection could be made because the target computer actively refused it. 
            /// This usually results from trying to connect to a service 
            /// that is inactive on the foreign host—that is,
            /// one with no server application running.  
            /// </summary>
            SOCKET_ERROR_CONNECTION_REFUSED = 10061
        }
        #endregion
        #region PROPERTIES
        /// <summary>
        /// The constructor does not set this, so it stays null until the raiser fills it in.
        /// TCPClient sets it before forwarding the event.
        /// </summary>
        public IRemoteInfo RemoteInfo
        {
            get { return _remoteInfo; }
            set { _remoteInfo = value; }
        }
        /// <summary>
        /// SocketException relevant to this error.
        /// </summary>
        public SocketException SocketException
        {
            // This is never null, because the constructor rejects null.
            get { return _socketException; }
        }
        /// <summary>
        /// ErrorCode relevant to the inner SocketException.
        /// </summary>
        public SocketErrorCodes ErrorCode
        {
            get { return _errorCode; }
        }
        /// <summary>
        /// ErrorMessage relevant to the relevant to the error code.
        /// </summary>
        public string ErrorMessage
        {
            get { return _errorMessage; }
        }
        #endregion
        #region METHODS
        /// <summary>
        /// Explains common socket error details.
        /// </summary>
        /// <param name="code"></param>
        private void InterpretErrorCode(SocketErrorCodes code)
        {
            //set the default error message
            switch (code)
            {
                // Each message repeats the doc text of its enum member, so change both together.
                // The enum values are compared against SocketException.ErrorCode, so the numbers
                // must stay as they are.
                case SocketErrorCodes.SOCKET_ERROR_CONNECTION_ABORTED:

                    _errorMessage = "WSAECONNABORTED. \r\nSoftware caused connection abort.\r\nAn established connection was aborted by the software in your host computer,\r\npossibly due to a data transmission time-out or protocol error.";
                    break;

                case SocketErrorCodes.SOCKET_ERROR_CONNECTION_RESET_BY_PEER:

                    _errorMessage = "Connection reset by peer.\r\nAn existing connection was forcibly closed by the remote host.\r\nThis normally results if the peer application on the remote\r\nhost is suddenly stopped, the host is rebooted,\r\nthe host or remote network interface is disabled, \r\nor the remote host uses a hard close \r\n(see setsockopt for more information on the SO_LINGER option on the remote socket).\r\nThis error may also result if a connection was broken due to keep-alive activity \r\ndetecting a failure while one or more operations are in progress. \r\nOperations that were in progress fail with WSAENETRESET. \r\nSubsequent operations fail with WSAECONNRESET.";
                    break;

                case SocketErrorCodes.SOCKET_ERROR_NOT_CONNECTED:

                    _errorMessage = "WSAENOTCONN: \r\nSocket is not connected. \r\nA request to send or receive data was disallowed because the socket is not connected\r\nand (when sending on a datagram socket using sendto) no address was supplied. \r\nAny other type of operation might also return this error—for example, \r\nsetsockopt setting SO_KEEPALIVE if the connection has been reset.";

                    break;

                case SocketErrorCodes.SOCKET_ERROR_CONNECTION_TIMED_OUT:

                    _errorMessage = "WSAETIMEDOUT: \r\nConnection timed out.\r\nA connection attempt failed because the connected party\r\ndid not properly respond after a period of time,\r\nor the established connection failed because the connected host has failed to respond.";

                    break;

                case SocketErrorCodes.SOCKET_ERROR_CONNECTION_REFUSED:

                    _errorMessage = "WSAECONNREFUSED: \r\nConnection refused. \r\nNo connection could be made because the target computer actively refused it. \r\nThis usually results from trying to connect to a service \r\nthat is inactive on the foreign host—that is,\r\none with no server application running.  ";

                    break;

                // This covers SOCKET_ERROR_UNKNOWN, SOCKET_ERROR_TARGET_TUNNEL_USED and every code
                // outside the enum.
                default:

                    _errorMessage = "Unknown Error. Please refer to the inner exception for details.";

                    break;
            }
        }

        private IRemoteInfo _remoteInfo;

        SocketException _socketException = null;

        SocketErrorCodes _errorCode;

        /// <summary>
        /// Every switch branch assigns this, and it is only assigned from the constructor, so
        /// ErrorMessage is fixed once construction is done.
        /// </summary>
        string _errorMessage = "";
        #endregion
    }//end of class ConnectionErrorEventArgs
}
