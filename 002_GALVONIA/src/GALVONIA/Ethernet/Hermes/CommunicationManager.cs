/*
 * Adapts the UDP/TCP client layer to the Hermes channel interfaces, identifying each peer by an
 * integer serial: the client's name parsed as a number. The constructor builds a UdpEndpoint
 * limited to HERMES_TCP and subscribes to its packet and connection events, and Start must be
 * called before any peer can connect. Incoming HERMES_DATA payloads are split into command blocks
 * and raised as Received with the sender's serial. Send splits outgoing blocks into packets no
 * larger than the client's maximum payload.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using GALVONIA.WelraNor.Utils;
using GALVONIA.WelraNor.Utils.Hermes;
using System.Runtime.CompilerServices;

namespace GALVONIA.Ethernet.Hermes {
    class CommunicationManager : IHermesCommChannel, IStartable {
        private static NLog.Logger _logger = NLog.LogManager.GetLogger( "GALVONIA.Ethernet.Hermes.CommunicationManager" );
        private UdpEndpoint _udpEndpoint;

        public CommunicationManager( IPEndPoint localEndPoint, string hostName ) {
            _udpEndpoint = new UdpEndpoint( localEndPoint, hostName, Protocol.HERMES_TCP );
            _udpEndpoint.ReceivedClientPacket += new EventHandler<ClientPacketReceivedEventArgs>( _udpEndpoint_ReceivedClientPacket );
            _udpEndpoint.ClientConnected += new EventHandler<ClientConnectedEventArgs>( _udpEndpoint_ClientConnected );
        }

        void _udpEndpoint_ClientConnected( object sender, ClientConnectedEventArgs e ) {
            if( ClientConnected != null )
                ClientConnected( this, new WelraNor.Utils.Hermes.ClientConnectedEventArgs( Int32.Parse( e.Client.Name ) ) );
        }

        void _udpEndpoint_ReceivedClientPacket( object sender, ClientPacketReceivedEventArgs e ) {
            Command cmd = e.Command;
            switch( cmd ) {
                case Command.HERMES_DATA:
                    ProcessHermesData( e.Client.Name, e.Data );
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Starts the communication manager
        /// </summary>
        public void Start() {
            _udpEndpoint.Start();
        }

        void ProcessHermesData( String name, IList<byte> data ) {
            int serial = Int32.Parse( name );
            IList<RawCommandBlock> cmdBlocks = RawCommandBlock.GetCommandBlocks( data, 0, data.Count );
            // Received is raised only when the payload held at least one command block and there
            // is a subscriber.
            if( Received != null && cmdBlocks.Count > 0 ) {
                Received( this, new CommandBlocksReceivedEventArgs( serial, cmdBlocks ) );
            }
        }

        #region IHermesCommunication Members

        public void Send( int receiverId, IEnumerable<RawCommandBlock> commandBlocks ) {
            Client cl = _udpEndpoint.GetClientByName( receiverId.ToString() );
            // A receiver with no connected client is ignored without error.
            if( cl == null ) {
                return;
            }
            int maxPayloadSize = cl.MaxPayloadSize;
            BlockPacketizer pk = new BlockPacketizer();
            pk.Enqueue( commandBlocks );
            // Each pass removes as many blocks as fit in maxPayloadSize and sends them as one
            // HERMES_DATA packet, so a large batch becomes several packets sent in order.
            while( !pk.IsEmpty ) {
                List<byte> packet = new List<byte>(256);
                // remove the proper number of cmd blocks from the queue and append to buf
                pk.GetPacket( packet, maxPayloadSize );
                cl.Send( Command.HERMES_DATA, packet ); // send the packet
            }
        }

        public event EventHandler<CommandBlocksReceivedEventArgs> Received;

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Closes the UDP endpoint; the event subscriptions made in the constructor stay attached.
        /// </summary>
        public void Dispose() {
            _udpEndpoint.Close();
        }
        
        #endregion

        #region IHermesCommChannel Members


        /// <summary>
        /// Disconnecting a serial that has no client does nothing.
        /// </summary>
        public void DisconnectClient( Int32 serialNumber ) {
            Client cl = _udpEndpoint.GetClientByName( serialNumber.ToString( ) );
            if( cl == null ) {
                return;
            }
            _udpEndpoint.CloseClient( cl );
        }

        #endregion

        public event EventHandler<WelraNor.Utils.Hermes.ClientConnectedEventArgs> ClientConnected;
    }
}
