/*
 * Holds the address and TCP port of a remote endpoint, either given directly or read from a
 * connected socket, and gives it value equality. Two instances naming the same address and port
 * compare equal and hash alike, for example as dictionary keys.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace GALVONIA.Net.Sockets
{
    /// <summary>
    /// An IIPRemoteInfo used to store "remote" IP TCP connections.
    /// </summary>
    internal class IPRemoteInfoImpl : IIPRemoteInfo
    {
        #region CONSTRUCTORS
        /// <summary>
        /// Ctor IPRemoteInfoImpl.
        /// </summary>
        public IPRemoteInfoImpl()
        {
        }
        /// <summary>
        /// Ctor IPRemoteInfoImpl with members.
        /// </summary>
        public IPRemoteInfoImpl(IPAddress address, int port)
        {
            _ipAddress = address;
            _tcpPort = port;

        }

        /// <summary>
        /// Takes the address and port from the socket's RemoteEndPoint, which must be an
        /// IPEndPoint; the socket itself is also kept in a field.
        /// </summary>
        public IPRemoteInfoImpl(Socket ipSocket)
        {
            _socket = ipSocket;

            IPEndPoint endPoint = (IPEndPoint)_socket.RemoteEndPoint;
            _ipAddress = endPoint.Address;
            _tcpPort = endPoint.Port;
        }
        #endregion
        #region PROPERTIES
        public IPAddress Address
        {
            get { return _ipAddress; }
            set
            {
                _ipAddress = value;
            }

        }

        public int TcpPort
        {
            get { return _tcpPort; }
            set
            {
                _tcpPort = value;
            }

        }
        #endregion

        #region METHODS
        public override bool Equals(object obj)
        {
            //Try to get the IPRemInfo
            try
            {
                // Requires the exact same runtime type, so a different IIPRemoteInfo
                // implementation with the same address and port is not equal.
                if (obj == null || this.GetType() != obj.GetType())
                    return false;

                IIPRemoteInfo info = (IIPRemoteInfo)obj;

                // object.Equals treats two null addresses as equal, so two default-constructed
                // instances (null address, port -1) are equal.
                if (object.Equals(info.Address, _ipAddress) && info.TcpPort == _tcpPort)
                {
                    return true;
                }
                else
                {
                    return false;
                }

            }
            catch (Exception)
            {
                //Return false
                return false;
            }

        }

        public override int GetHashCode()
        {
            return _ipAddress.GetHashCode() ^ _tcpPort;
        }
        #endregion


        #region	FIELDS
        private System.Net.Sockets.Socket _socket = null;

        private IPAddress _ipAddress = null;

        /// <summary>
        /// -1 marks that no port has been set, as left by the parameterless constructor.
        /// </summary>
        private int _tcpPort = -1;
        #endregion
    }//end of class IPRemInfoImpl
}
