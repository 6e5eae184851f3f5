/*
 * Defines the data-layer contracts. A comm server answers connect requests with a status, a serial
 * port name and a baud rate, and raises an event when all clients have gone. The IP variant is
 * started from an IServerConfig, can address its response to one remote, and takes incoming data
 * from a given remote as a stream. A data client connects to the device network over a serial port
 * at a given baud rate.
 */
namespace GALVONIA.WelraNor.DataLayer {
    internal delegate void AllClientsDisconnectedEventHandler(object sender, System.EventArgs e);
    internal delegate void ConnectRequestEventHandler(object sender, ConnectRequestEventArgs e);
    internal interface IClientConfig {
        System.Net.IPAddress RemoteAddress {
            get;
            set;
        }
        int RemotePort {
            get;
            set;
        }
        GALVONIA.Security.Cryptography.ICryptoSettings CryptoSettings {
            get;
            set;
        }
    }
    internal interface ICommServer : GALVONIA.WelraNor.Utils.IOMCommOut, GALVONIA.WelraNor.Utils.IOMCommIn {
        void SendConnectResponse(string status, string rs232Port, string baudRate);
        event ConnectRequestEventHandler ConnectRequest;
        event AllClientsDisconnectedEventHandler AllClientsDisconnected;
    }
    internal interface ICommServerIP : ICommServer, GALVONIA.WelraNor.Utils.IOMCommOut, GALVONIA.WelraNor.Utils.IOMCommIn, System.IDisposable {
        /// <summary>
        /// Adds a remote target to the three-string response inherited from ICommServer.
        /// </summary>
        void SendConnectResponse(string status, string rs232Port, string baudRate, GALVONIA.Net.Sockets.IRemoteInfo remoteTarget);
        /// <summary>
        /// Receives the info of the client that left together with how many clients remain
        /// connected.
        /// </summary>
        void DisconnectedFromRemoteClient(ClientInfo clInfo, int remainingConnectedClients);
        void ProcessReceivedData(GALVONIA.Net.Sockets.IRemoteInfo sender, System.IO.MemoryStream data);
        void StartCommServer(IServerConfig serverConf);
        event GALVONIA.Net.Sockets.ShutDownEventHandler ShutDown;
    }
    internal interface IDataClient : System.IDisposable, GALVONIA.WelraNor.Utils.IOMComm, GALVONIA.WelraNor.Utils.IOMCommOut, GALVONIA.WelraNor.Utils.IOMCommIn {
        /// <summary>
        /// The baud rate is a GALVONIA_BaudRate value, while the port is passed as a string.
        /// </summary>
        void ConnectOMNetwork(string RS232Port, GALVONIA.WelraNor.Utils.GALVONIA_BaudRate baudRate);
    }
    /// <summary>
    /// Holds the settings that StartCommServer receives.
    /// </summary>
    internal interface IServerConfig {
        int ListenPort {
            get;
            set;
        }
        bool RemoteConnectionEnabled {
            get;
            set;
        }
        System.Net.IPAddress[] RestrictedToIpAddresses {
            get;
            set;
        }
        bool AllowRemoteConfigChanges {
            get;
            set;
        }
    }
}
