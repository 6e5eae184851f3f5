/*
 * Defines the TCP communication contracts: channels that send byte arrays and raise ReceivedData,
 * a client channel that exposes its active connection and reports errors and shutdown, a server
 * that listens on a port and announces established connections, and a crypto service over byte
 * arrays. ITCPClient merges the connection, client-channel and plain-channel contracts and adds
 * Connect, so one object both announces its connection and carries data.
 */
namespace GALVONIA.Net.Sockets {
    /// <summary>
    /// ConnectionError and ConnectionErrorEventHandler have the same signature but are distinct
    /// delegate types. The events here use ConnectionErrorEventHandler, so a ConnectionError
    /// instance cannot be attached to them directly.
    /// </summary>
    internal delegate void ConnectionError(object sender, ConnectionErrorEventArgs e);
    internal delegate void ConnectionErrorEventHandler(object sender, ConnectionErrorEventArgs e);
    internal delegate void ConnectionEventHandler(object sender, ConnectionEventArgs e);
    /// <summary>
    /// Each algorithm has a plain member and a _FIXED member; PLAIN is 0, the value an unset field
    /// holds.
    /// </summary>
    internal enum CryptoTypes : int {
        PLAIN = 0,
        DES = 1,
        DES_FIXED = 2,
        TRIPLE_DES = 3,
        TRIPLE_DES_FIXED = 4,
        RSA = 5,
        RSA_FIXED = 6,
    }
    internal interface IClientCommChannel : ICommChannel, System.IDisposable {
        IRemoteInfo ActiveConnection {
            get;
        }
        bool ShutdownChannel();
        event ConnectionErrorEventHandler ConnectionError;
        event ShuttingDownEventHandler ShuttingDown;
        event ShutDownEventHandler ShutDown;
    }
    internal interface ICommChannel {
        void SendData(byte[] data);
        event ReceivedDataEventHandler ReceivedData;
    }
    internal interface ICommConnection {
        event ConnectionEventHandler ConnectionEstablished;
    }
    internal interface ICryptoService {
        byte[] Decrypt(byte[] data);
        byte[] Encrypt(byte[] data);
        /// <summary>
        /// The key is carried as an XmlDocument, not as raw bytes.
        /// </summary>
        System.Xml.XmlDocument CryptoKey {
            get;
            set;
        }
        CryptoTypes CryptoType {
            get;
            set;
        }
    }
    internal interface IIPRemoteInfo : IRemoteInfo {
        System.Net.IPAddress Address {
            get;
            set;
        }
        int TcpPort {
            get;
            set;
        }
    }
    internal interface ITCPClient : ICommConnection, IClientCommChannel, ICommChannel, System.IDisposable {
        void Connect();
    }
    internal interface ITCPServer : ICommConnection, System.IDisposable {
        void Listen(int tcpPort);
        void Listen(int tcpPort, System.Net.IPAddress[] allowedClients);
        void Shutdown();
    }
    internal interface ITcpIpSocket : System.IDisposable {
        System.Net.Sockets.Socket IPSocket {
            get;
        }
        IRemoteInfo RemoteInfo {
            get;
        }
        void SendData(byte[] data);
        event ReceivedDataEventHandler ReceivedData;
        event ConnectionErrorEventHandler ConnectionError;
    }
    internal delegate void ReceivedData(byte[] receivedDataBuffer);
    internal delegate void ReceivedDataEventHandler(object sender, ReceivedDataEventArgs e);
    internal delegate void ShutDownEventHandler(object sender, ShutDownEventArgs e);
    internal delegate void ShuttingDownEventHandler(object sender, ShuttingDownEventArgs e);
    internal delegate void SocketConnected();
}
