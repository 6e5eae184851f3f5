/*
 * Builds the socket layer's concrete endpoint, client and server objects but hands back only their
 * interfaces, so callers never name IPRemoteInfoImpl, TCPClient or TCPServer. Internal overloads
 * wrap sockets or addresses the library already holds, while the public ones let outside code open
 * a client to an address and port or create a server.
 */
using System.Net;
using System.Net.Sockets;
using System.Xml;
using GALVONIA.Net.Sockets;

namespace GALVONIA.Net.Sockets
{
    /// <summary>
    /// Stellt eine Factory für die Erstellung von Client- und Server-Sockets bereit
    /// </summary>
    internal class TCPFactory
    {
        public TCPFactory()
        {
        }

        ~TCPFactory()
        {
        }

        internal ICryptoService CreateCryptoService(CryptoTypes type)
        {
            return null;
        }

        internal ICryptoService CreateCryptoService(XmlDocument key)
        {
            return null;
        }

        #region IPAddress and Port-based Factory Method

        internal static IIPRemoteInfo CreateIPRemoteInfo()
        {
            return new IPRemoteInfoImpl();
        }


        internal static IIPRemoteInfo CreateIPRemoteInfo(IPAddress address, int port)
        {
            return new IPRemoteInfoImpl(address, port);
        }

        internal static IIPRemoteInfo CreateIPRemoteInfo(Socket socket)
        {
            return new IPRemoteInfoImpl(socket);
        }

        /// <summary>
        /// Builds the same TCPClient as CreateTCPClient(Socket), typed as a comm channel; calling
        /// both on one socket yields two separate wrappers.
        /// </summary>
        internal static IClientCommChannel CreateClientCommChannel(Socket socket)
        {
            return new TCPClient(socket);
        }

        internal static ITCPClient CreateTCPClient(Socket socket)
        {
            return new TCPClient(socket);
        }

        #endregion

        public static ITCPClient CreateTCPClient(IPAddress address, int port)
        {
            return new TCPClient(address, port);
        }

        public static ITCPServer CreateTCPServer()
        {
            return new TCPServer();
        }
    }
}
