/*
 * Carries framed commands over one outbound TCP socket. Each frame is a 4-byte header, with the
 * command in byte 0 and the payload length little-endian in bytes 2 and 3, followed by that many
 * payload bytes. Receiving runs as a chain of async callbacks: header bytes accumulate until all
 * four have arrived, the payload buffer is then filled, Received is raised, and the next header
 * read starts. Any socket error or early end of stream goes through Close, which raises
 * Disconnected.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using GALVONIA.WelraNor.Utils;
using System.Collections.Generic;

namespace GALVONIA.Ethernet {
    class TcpEndpoint {
        private readonly static NLog.Logger _logger = NLog.LogManager.GetLogger( "GALVONIA.Ethernet.TcpEndpoint" );
        private Socket _socket;
        private byte[] _header = new byte[4];
        private Byte[] _data = null;
        /// <summary>
        /// Shared by the header and payload phases and reset to zero between them, which relies on
        /// only one receive being outstanding at a time.
        /// </summary>
        private int _bytesRead = 0;
        /// <summary>
        /// Volatile so that Send on another thread sees a close made by a receive callback.
        /// </summary>
        private volatile Boolean _closed = false;
        private Object _closeLock = new Object();
        private readonly IPEndPoint _remoteEndpoint;
        public TcpEndpoint( IPEndPoint remoteEndpoint ) {
            _socket = new Socket( AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp );
            _remoteEndpoint = remoteEndpoint;
        }

        /// <summary>Connects once Received and Disconnected are hooked: a SOL sends its power-on data as soon as it is connected.</summary>
        internal void Connect() {
            _socket.BeginConnect( _remoteEndpoint, Connected, null );
        }

        void Connected( IAsyncResult result ) {
            try {
                _socket.EndConnect( result );
            } catch( SocketException ex ) {
                _logger.ErrorException( "Exception while connecting", ex );
                Close();
                return;
            } catch( ObjectDisposedException ) {
                // The socket was closed before the connect completed; no Disconnected is raised
                // from here.
                return;
            }
            BeginReceiveHeader();
        }

        void BeginReceiveHeader() {
            _socket.BeginReceive( _header, _bytesRead, _header.Length - _bytesRead, SocketFlags.None, ReceivedHeader, null );
        }

        void ReceivedHeader( IAsyncResult result ) {
            try {
                int len = _socket.EndReceive( result );
                // Zero bytes means the peer closed the stream, even if part of a header had
                // already arrived.
                if( len == 0 ) {
                    _logger.Error( "Did not receive the Tcp command header" );
                    Close();
                    return;
                } 
                _bytesRead += len;
                if( _bytesRead < _header.Length ) {
                    BeginReceiveHeader();
                    return;
                }
                _bytesRead = 0;

                // Example: header bytes 07 00 2C 01 give a length of 0x012C = 300, so a 300-byte
                // buffer is read next; the largest possible payload is 65535 bytes.
                int dataLen = _header[2] | ( _header[3] << 8 );
                _data = new Byte[dataLen];
                _socket.BeginReceive( _data, 0, dataLen, SocketFlags.None, ReceivedData, null );
            } catch( SocketException ex ) {
                _logger.ErrorException( "Exception while receiving", ex );
                Close();
            }
            catch( ObjectDisposedException ) {
            }
        }

        void ReceivedData( IAsyncResult result ) {
            try {
                int len = _socket.EndReceive( result );
                _bytesRead += len;
                // A zero-byte read before the buffer is full means the peer ended the stream in
                // the middle of a payload.
                if( len == 0 && _bytesRead != _data.Length ) {
                    _logger.Error( "Could not read data; expected {0}, but got {1} bytes", _data.Length, _bytesRead );
                    Close();
                } else if( _bytesRead < _data.Length ) {
                    _socket.BeginReceive( _data, _bytesRead, _data.Length - _bytesRead, SocketFlags.None, ReceivedData, null );
                    return;
                } else if( Received != null ) {
                    // The next frame allocates a new array, so this buffer is not overwritten by
                    // later reads while subscribers hold it.
                    DataView data = new DataView( _data, 0, _bytesRead );
                    Command cmd = (Command) _header[0];
                    Received( this, new PacketReceivedEventArgs( cmd, data ) );
                }
                // request more data
                _bytesRead = 0;
                BeginReceiveHeader();
            } catch( SocketException ex ) {
                _logger.ErrorException( "Exception while receiving", ex );
                Close();
            }
            catch( ObjectDisposedException ) {
            }
        }

        internal void Close() {
            try {
                bool closed;
                lock( _closeLock ) {
                    // Only the first caller shuts the socket down; later calls skip that step but
                    // still raise Disconnected.
                    closed = !_closed;
                    _closed = true;
                }
                if( closed ) {
                    _socket.Shutdown( SocketShutdown.Both );
                    _socket.Close();
                }
            } catch { }
            if( Disconnected != null )
                Disconnected( this, EventArgs.Empty );
        }

        public void Send( Command cmd, IList<byte> data ) {
            if( _closed )
                return;
            try {
                // For len 300 the header becomes cmd, 0, 0x2C, 0x01; byte 1 is always sent as
                // zero.
                int len = data.Count;
                // build the cmd header
                byte[] cmdData = new byte[] { (byte) cmd, 0, (byte) ( len & 0xFF ), (byte) ( ( len & 0xFF00 ) >> 8 ) };
                byte[] b = new byte[cmdData.Length + data.Count];
                cmdData.CopyTo( b, 0 );
                data.CopyTo( b, cmdData.Length );
                // A synchronous send of the whole frame on the caller's thread.
                _socket.Send( b );
            } catch( SocketException ex ) {
                _logger.ErrorException( "Exception while sending", ex );
                Close();
            }
            catch( ObjectDisposedException ) {
            }
        }

        public event EventHandler<PacketReceivedEventArgs> Received;
        public event EventHandler Disconnected;
    }


}
