/*
 * Represents one remote peer found over UDP and carries it from a HELLO_HOST handshake to a TCP
 * data channel. The UDP endpoint hands each header to ReceivedPacket, which dispatches on the
 * client's state. HELLO_HOST records the peer's name, negotiates protocols and replies with
 * HELLO_CLIENT, and a later GO opens a TcpEndpoint back to the peer's address on the announced
 * port. From then on, inbound TCP packets are logged and re-raised as Received, Send writes
 * through the same endpoint, and a TCP disconnect surfaces as Disconnected. The event-argument
 * classes at the end carry a client, or a command with its payload, to subscribers.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;
using GALVONIA.WelraNor.Utils;
using System.Runtime.CompilerServices;

namespace GALVONIA.Ethernet {
    class Client {
        /// <summary>
        /// Exposed through MaxPayloadSize so senders can split outgoing data into packets no larger
        /// than this.
        /// </summary>
        private const int MAX_PAYLOAD_SIZE = 4096;
        private readonly IPEndPoint _clientEndPoint;
        /// <summary>
        /// Only DISCONNECTED and CONNECTING are ever assigned in this class; once HELLO_HOST moves
        /// the client to CONNECTING it stays there, so every later GO or repeated HELLO_HOST goes
        /// through ConnectingReceivedPacket.
        /// </summary>
        private ClientState _state = ClientState.DISCONNECTED;
        private Protocol _protocols = Protocol.NONE;
        /// <summary>
        /// Set once by the constructor and never NONE; HandleHelloHost intersects the peer's
        /// advertised protocols with it.
        /// </summary>
        private readonly Protocol _allowedProtocols = Protocol.NONE;
        private String _name = String.Empty;
        private readonly static NLog.Logger _logger = NLog.LogManager.GetLogger( "GALVONIA.Ethernet.Client" );
        private readonly static NLog.Logger _tcpDataLogger = NLog.LogManager.GetLogger("GALVONIA_TCP_CHANNEL");
        internal const String HERMES_TCP_ID = "HERMESTCP";

        private UdpEndpoint _endpoint;
        private TcpEndpoint _tcpEndpoint;
	
        public Client( UdpEndpoint enpoint, IPEndPoint clientEndPoint, Protocol allowedProtocols ) {
            if( allowedProtocols == Protocol.NONE )
                throw new InvalidOperationException( "Must specify at least one allowed protocol" );
            _allowedProtocols = allowedProtocols;
            _clientEndPoint = clientEndPoint;
            _endpoint = enpoint;
        }


        internal IPEndPoint RemoteEndPoint {
            get {
                return _clientEndPoint; 
            }
        }

        public String Name {
            get { return _name; }
        }

        public int MaxPayloadSize {
            get {
                return MAX_PAYLOAD_SIZE;
            }
        }
        
	    /// <summary>
	    /// Packets arriving in any state other than the two handled here are dropped without
	    /// logging; data and dataSize are passed on but neither handler reads them.
	    /// </summary>
	    internal void ReceivedPacket(UdpEndpoint.ProtocolHeader header, Byte[] data, int dataSize) {
            switch( _state ) {
                case ClientState.DISCONNECTED:
                    DisconnectedReceivedPacket(header, data, dataSize);
                    break;
                case ClientState.CONNECTING:
                    ConnectingReceivedPacket(header, data, dataSize);
                    break;
            }
        }

        private void ConnectingReceivedPacket(UdpEndpoint.ProtocolHeader header, Byte[] data, int dataSize) {
            String command = header.Command;
            // A repeated HELLO_HOST restarts negotiation: the name and protocols are computed
            // again and HELLO_CLIENT is sent again.
            if( command == "HELLO_HOST" ) {
                HandleHelloHost(header);
                return;
            }
            if( command != "GO" ) // whatever it is, we don't care
                return;
            // An empty Protocol option marks a peer that does not negotiate protocols; it is
            // logged and the GO is ignored, leaving any existing TCP endpoint untouched.
            String protocolType = header.GetOptionValue( "Protocol" );
            if( protocolType == String.Empty ) {
                _logger.Error( "Old Client {0} tries to connect: Not supported", this );
                return;
            }
            if( protocolType != HERMES_TCP_ID ) {
                _logger.Error( "Received invalid protocol type '{0}'", protocolType );
                return;
            }
            // Parsed before anything is changed, so a non-numeric Port throws out of this method
            // while the previous TCP endpoint is still open.
            int portNumber = Int32.Parse( header.GetOptionValue( "Port" ) );

            // A second GO replaces the channel; closing the old endpoint raises its Disconnected,
            // and through the handler still attached, this client's Disconnected.
            if( _tcpEndpoint != null )
                _tcpEndpoint.Close();
            _endpoint.OnClientConnected( this );

            // The TCP connection goes back to the address the UDP packets came from, and only the
            // port comes from the GO header; both handlers are attached before Connect so that
            // early data is not missed.
            _tcpEndpoint = new TcpEndpoint( new IPEndPoint( _clientEndPoint.Address, portNumber ) );
            _tcpEndpoint.Received += new EventHandler<PacketReceivedEventArgs>( _tcpEndpoint_Received );
            _tcpEndpoint.Disconnected += new EventHandler( _tcpEndpoint_Disconnected );

            // register the name with the udp endpoint so that packets from this client can be rooted to
            // the appropriate client object. This way we avoid sending the name in every packet header
            _endpoint.RegisterName( Name, this );
            // Connect is asynchronous: returning here does not mean the socket is connected, and a
            // failed connect shows up later as Disconnected.
            _tcpEndpoint.Connect();
        }

        void _tcpEndpoint_Disconnected( object sender, EventArgs e ) {
            OnDisconnected( );
        }

        private static String BuildLogData( bool input, String name, Command cmd, IList<byte> data  ) {
            System.Text.StringBuilder bld = new System.Text.StringBuilder(1024);
            bld.Append( "CMD=" );
            bld.Append( cmd.ToString() );
            bld.Append( " " );
            WelraNor.Utils.Logging.OMTeleLogFormater.AppendLog( bld, input, name, data );
            return bld.ToString();
        }

        private void DoTcpLog( bool input, String name, Command cmd, IList<byte> data ) {
            if( _tcpDataLogger.IsDebugEnabled ) {
                _tcpDataLogger.Debug( BuildLogData(input, name, cmd, data));
            }
        }

        /// <summary>
        /// Inbound TCP packets are logged only when something subscribes to Received; with no
        /// subscriber they are discarded.
        /// </summary>
        void _tcpEndpoint_Received( object sender, PacketReceivedEventArgs e ) {
            if( Received != null ) {
                DoTcpLog( true, _name, e.Command, e.Data );
                Received( this, e );
            }
        }

        /// <summary>
        /// The name comes from the Name option; a packet without it is logged and leaves the state,
        /// name and protocols as they were.
        /// </summary>
        private void HandleHelloHost(UdpEndpoint.ProtocolHeader header) {
            System.Diagnostics.Debug.WriteLine("Client.HandleHelloHost - "+header.ToString());
            String clientName = header.GetOptionValue( "Name" );
            if( clientName == null ) {
                // the client do not follow the protocol, ignore the person
                _logger.Error("HELLO_HOST packet from {0} does not contain a Name", _clientEndPoint);
                return;
            }
            _name = clientName;

            // check that the client supports the desired protocol(s)
            String clientProtocols = header.GetOptionValue( "Protocols" );
            _protocols = Protocol.NONE;
            Protocol selectedProtocols = Protocol.NONE;
            if( clientProtocols != null ) {
                // Protocols is a semicolon-separated list; for example "HERMESTCP;OTHER" sets only
                // HERMES_TCP, because unknown entries are skipped.
                String[] protocols = clientProtocols.Split( new char[] { ';' } );
                foreach( String protocol in protocols ) {
                    if(protocol == HERMES_TCP_ID) {
                        _protocols |= Protocol.HERMES_TCP;
                    }
                }
            }
            // only use the protocols that both me and client supports
            _protocols &= _allowedProtocols;

            if( ( _protocols & Protocol.HERMES_TCP ) != 0 ) {
                _logger.Info( "Using Galvonia TCP protocol" );
                selectedProtocols = Protocol.HERMES_TCP;
            } else{
                _logger.Error( "Client {0} does not support the OMTCP protocol, client version may be outdated", this );
            }

            // The client moves to CONNECTING even when no common protocol was found; the peer then
            // receives HELLO_CLIENT with NONE selected.
            _state = ClientState.CONNECTING;

            _endpoint.SendHelloClient( _clientEndPoint, selectedProtocols );
        }

        /// <summary>
        /// Anything other than HELLO_HOST before the handshake is logged as an error and dropped.
        /// </summary>
        private void DisconnectedReceivedPacket(UdpEndpoint.ProtocolHeader header, Byte[] data, int dataSize) {
            if( header.Command == "HELLO_HOST" )
                HandleHelloHost(header);
            else
                _logger.Error( "Received invalid command while in the disconnected state: {0}", header.Command );
        }

        #region IClient Members

        internal void OnDisconnected( ) {
            if( Disconnected != null )
                Disconnected( this, EventArgs.Empty );
        }

        /// <summary>
        /// Until a GO has created the TCP endpoint, Send does nothing; outgoing data is logged with
        /// the client's name before it is written.
        /// </summary>
        public void Send( Command cmd, IList<byte> data ) {
            if( _tcpEndpoint != null ) {
                DoTcpLog( false, _name, cmd, data );
                _tcpEndpoint.Send( cmd, data );
            }
        }
        public event EventHandler<PacketReceivedEventArgs> Received;
        public event EventHandler Disconnected;
        #endregion

        /// <summary>
        /// Closes only the TCP channel, which raises Disconnected; nothing happens if no GO was
        /// ever processed.
        /// </summary>
        public void Close() {
            if( _tcpEndpoint != null )
                _tcpEndpoint.Close();
        }
        
    }

    class ClientConnectedEventArgs : EventArgs {
        private readonly Client _client;

        internal Client Client {
            get { return _client; }
        }

        public ClientConnectedEventArgs( Client client ) {
            _client = client;
        }
    }

    class PacketReceivedEventArgs : EventArgs {
        readonly IList<byte> _data;
        readonly Command _command;

        public IList<byte> Data {
            get { return _data; }
        }

        public Command Command {
            get { return _command; }
        }

        public PacketReceivedEventArgs( Command command, IList<byte> data ) {
            _data = data;
            _command = command;
        }
    }

    class ClientPacketReceivedEventArgs : PacketReceivedEventArgs {
        readonly Client _client;

        public Client Client {
            get { return _client; }
        }

        public ClientPacketReceivedEventArgs( Client client, Command command, IList<byte> data)
            :base(command, data) {
            _client = client;
        }
    }
}
