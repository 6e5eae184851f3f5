using System;
using System.Net.Sockets;

namespace GALVONIA.Net.Sockets
{
    /// <summary>
    /// EventArgs for new connection events. Generically propagted from TCPClient when a connection is accepted or a connection attempt is made.
    /// </summary>
    internal class ConnectionEventArgs : EventArgs
    {
        #region CONSTRUCTORS
        /// <summary>
        /// Ctor ConnectionEventArgs.
        /// </summary>
        /// <param name="remoteInfo"></param>
        internal ConnectionEventArgs(IRemoteInfo remoteInfo)
        {
            // Only the remote side is known here. CommChannel stays null until a handler assigns
            // it.
            _remoteInfo = remoteInfo;
        }
        ///<summary>
        /// Ctor ConnectionEventArgsAndPassInTheRealTCPClient.
        ///</summary>
        internal ConnectionEventArgs(IClientCommChannel client)
        {
            _clientCommChannel = client;

            // ActiveConnection is read once, at construction. A null client throws
            // NullReferenceException here.
            _remoteInfo = client.ActiveConnection;
        }
        ///<summary>
        /// Ctor ConnectionEventArgsAndPassInTheRealTCPClient.
        ///</summary>
        internal ConnectionEventArgs(IClientCommChannel client, IRemoteInfo remoteInfo)
        {
            _clientCommChannel = client;

            _remoteInfo = remoteInfo;
        }
        #endregion

        #region PROPERTIES
        /// <summary>
        /// RemoteInfo
        /// </summary>
        public IRemoteInfo RemoteInfo
        {
            get { return _remoteInfo; }
        }

        /// <summary>
        /// This is settable so a forwarding channel can put itself in place of the inner socket, as
        /// TCPClient does.
        /// </summary>
        public IClientCommChannel CommChannel
        {
            get { return _clientCommChannel; }

            set { _clientCommChannel = value; }
        }
        #endregion

        #region STATICS AND CONSTANTS
        /// <summary>
        /// The Connecting RemoteInfo.
        /// </summary>
        IRemoteInfo _remoteInfo = null;

        /// <summary>
        /// The realTCPClient annulled as object.
        /// </summary>
        IClientCommChannel _clientCommChannel = null;
        #endregion

    }//end ConnectionEventArgs
}
