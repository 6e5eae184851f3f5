/*
 * Receives UDP datagrams on one bound IPv4 socket, parses each one's text header and passes it to
 * a Client object kept per sender address and port, created on first contact. After Start,
 * receiving is a chain of BeginReceiveFrom calls on one shared 4096-byte buffer: each completion
 * parses the header, hands header and buffer to the client, then posts the next receive. Clients
 * are also indexed by a name they register, and both maps are guarded by _clientSync. Client
 * events are re-raised as endpoint events, and Close stops the socket before closing the clients
 * it holds.
 */
using System;
using System.Net;
using System.Collections.Generic;
using System.Text;
using System.Net.Sockets;

using NLog;


namespace GALVONIA.Ethernet
{
	internal class UdpEndpoint
	{
		/// <summary>
		/// Parses the ASCII header at the front of a datagram: the first line is the command, then
		/// Key=Value lines up to an empty line. HeaderSize is the offset just past that empty line,
		/// where the payload starts.
		/// </summary>
		public class ProtocolHeader
		{
			private string _command;
			
			private Dictionary<string, string> _options = new Dictionary<string, string>();
			
			private int _headerSize;
			
			public string Command
			{
				get
				{
					return _command;
				}
			}
			
			public int HeaderSize
			{
				get
				{
					return _headerSize;
				}
			}
			
			
			
			/// <summary>
			/// Returns null when the option is absent, and an empty string for an option line that
			/// had no '='.
			/// </summary>
			public string GetOptionValue(string optionName)
			{
				string result;
				_options.TryGetValue(optionName, out result);
				return result;
			}
			
			/// <summary>
			/// Example: HELLO\nName=x\nFlag\n\n gives Command HELLO, options Name=x and Flag with
			/// an empty value, and HeaderSize 19, since the empty line's newline sits at offset 18.
			/// A value may itself contain '=' because the split is at the first one, and a repeated
			/// key keeps its last value.
			/// </summary>
			public ProtocolHeader(byte[] packet, int size)
			{
				string line;
				int start = ReadLine(0, packet, size, out line);
				_command = line;
				
				while (true)
				{
					start = ReadLine(start, packet, size, out line);
					if (line == string.Empty) break;

					int equalChar = line.IndexOf('=');
					string key, value;
					if (equalChar != -1)
					{
						key = line.Substring(0, equalChar);
						value = line.Substring(equalChar + 1);
					}
					else
					{
						key = line;
						value = string.Empty;
					}

					_options[key] = value;
				}
				_headerSize = start;
			}

			/// <summary>
			/// Returns the bytes from start up to the next newline as the line, without the
			/// newline, plus the index after it; a carriage return before the newline stays in the
			/// line. Only bytes below size are scanned.
			/// </summary>
			private int ReadLine(int start, byte[] packet, int size, out string line)
			{
				Encoding encoding = Encoding.ASCII;

				int index = start;
				while (index < size)
				{
					if (packet[index] == '\n')
					{
						line = encoding.GetString(packet, start, index - start);
						return index + 1;
					}
					++index;
				}
				throw new InvalidOperationException("Packet header contains no end marker");
			}


			public override string ToString()
			{
				StringBuilder b = new StringBuilder();
				b.Append("cmd=");
				b.Append(this.Command);
				b.Append("headerSize=");
				b.Append(this.HeaderSize);
				b.Append("options=[");
				foreach (KeyValuePair<string, string> pair in _options)
				{
					b.Append(pair.Key);
					b.Append("=");
					b.Append(pair.Value);
					b.Append(";");
				}
				return b.ToString();
			}
		}

		static private Logger _logger = LogManager.GetLogger("GALVONIA.Ethernet.UdpEndpoint");
			
		public event EventHandler<ClientPacketReceivedEventArgs> ReceivedClientPacket;
		
		public event EventHandler<ClientConnectedEventArgs> ClientConnected;
		
		/// <summary>
		/// Shared by every receive; its contents are valid only until the next receive is posted.
		/// </summary>
		private byte[] _receiveBuffer = new byte[4096];

		/// <summary>
		/// Keyed by full sender address and port, so the same host on another port becomes a
		/// separate client.
		/// </summary>
		private Dictionary<IPEndPoint, Client> _addressToClient = new Dictionary<IPEndPoint, Client>();
		
		private Dictionary<string, Client> _nameToClient = new Dictionary<string, Client>();

		private Socket _socket;

		private object _clientSync = new object();
		
		private readonly string _hostName;

		private Protocol _allowedProtocols;

		public UdpEndpoint(IPEndPoint localEndPoint, string hostName, Protocol allowedProtocols)
		{
			_allowedProtocols = allowedProtocols;
			_hostName = hostName;
			_socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
			_socket.Bind(localEndPoint);
		}
		
		public void Start()
		{
			_logger.Info("Starting UDP Endpoint; Listening at {0}", _socket.LocalEndPoint);
			
			EndPoint dummyEndPoint = new IPEndPoint(IPAddress.Any, 0);
			_socket.BeginReceiveFrom(_receiveBuffer, 0, _receiveBuffer.Length, SocketFlags.None, ref dummyEndPoint,  new AsyncCallback(ReceivedPacket), null);
		}
		
		private void ReceivedPacket(IAsyncResult result)
		{
			try
			{
				EndPoint clientEndPoint = new IPEndPoint(IPAddress.Any, 0);
				int size = _socket.EndReceiveFrom(result, ref clientEndPoint);
				_logger.Info("Received {0} bytes", size);

				ProtocolHeader header;
				try
				{
					header = new ProtocolHeader(_receiveBuffer, size);
				}
				catch (InvalidOperationException ex)
				{
					_logger.Warn("Ignoring malformed packet from {0}: {1}", clientEndPoint, ex.Message);
					// A malformed packet is logged and dropped, but the next receive must still be
					// posted or listening would stop.
					_socket.BeginReceiveFrom(_receiveBuffer, 0, _receiveBuffer.Length, SocketFlags.None, ref clientEndPoint, new AsyncCallback(ReceivedPacket), null);
					return;
				}

				IPEndPoint clientIPEndPoint = (IPEndPoint)clientEndPoint;
				Client client;
				lock (_clientSync)
				{
					_addressToClient.TryGetValue(clientIPEndPoint, out client);
				}

				if (client == null)
				{
					client = new Client(this, clientIPEndPoint, _allowedProtocols);
					client.Received += new EventHandler<PacketReceivedEventArgs>(client_Received);
					client.Disconnected += new EventHandler(client_Disconnected);

					lock (_clientSync)
					{
						_addressToClient.Add(clientIPEndPoint, client);
					}
				}

				// The next receive is posted only after this call returns, so the client reads the
				// buffer before the next datagram overwrites it.
				client.ReceivedPacket(header, _receiveBuffer, size);

				_socket.BeginReceiveFrom(_receiveBuffer, 0, _receiveBuffer.Length, SocketFlags.None, ref clientEndPoint, new AsyncCallback(ReceivedPacket), null);
			}
			catch (SocketException)
			{
				// Any other socket error skips the packet and keeps the receive chain alive with a
				// fresh sender placeholder.
				EndPoint clientEndPoint = new IPEndPoint(IPAddress.Any, 0);
				// a receive pending at Close can end in a SocketException too: a closed socket takes no new receive
				try { _socket.BeginReceiveFrom(_receiveBuffer, 0, _receiveBuffer.Length, SocketFlags.None, ref clientEndPoint, new AsyncCallback(ReceivedPacket), null); }
				catch (ObjectDisposedException) { }
			}
			catch (ObjectDisposedException)
			{
				// Socket closed => ignore
			}
		}

		private void client_Disconnected(object sender, EventArgs e)
		{
			RemoveClient((Client)sender);
		}

		private void RemoveClient(Client client)
		{
			lock (_clientSync)
			{
				_addressToClient.Remove(client.RemoteEndPoint);
				_nameToClient.Remove(client.Name);
			}
		}

		private void client_Received(object sender, PacketReceivedEventArgs e)
		{
			if (ReceivedClientPacket != null)
			{
				ReceivedClientPacket(this, new ClientPacketReceivedEventArgs((Client)sender, e.Command, e.Data));
			}
		}

		/// <summary>
		/// Register the name (unique SerialNo. of a device) in the Endpoint. If any client is already registered it will disconnected.
		/// </summary>
		internal void RegisterName(string name, Client client)
		{
			Client currentClient;

			lock (_clientSync)
			{
				_nameToClient.TryGetValue(name, out     currentClient);
				_nameToClient[name] = client;
			}

			if (currentClient != null)
			{
				_logger.Info("Disconnection client {0}, because client {1} connected with the same serial number", currentClient, client);
				// Unsubscribing first keeps the old client's disconnect from calling RemoveClient,
				// which would delete the name entry now owned by the new client.
				currentClient.Disconnected -= new EventHandler(client_Disconnected);
				currentClient.OnDisconnected();
			}
			else
			{
				_logger.Info("New client connected: {0}", client);
			}
		}

		internal void SendHelloClient(IPEndPoint clientEndPoint, Protocol protocol)
		{
			// Uses the same header format ProtocolHeader parses; for host gw with HERMES_TCP set
			// the message is HELLO_CLIENT\nName=gw\nProtocol=HERMESTCP\n\n.
			var d = "HELLO_CLIENT\n";
			d += "Name="+_hostName+"\n";
			if ( (protocol & Protocol.HERMES_TCP) != 0)
			{
				d += "Protocol=HERMESTCP\n";
			}
			d += "\n";

			byte[] data = Encoding.ASCII.GetBytes(d);
			_socket.SendTo(data, clientEndPoint);
		}

		internal Client GetClientByName(string name)
		{
			Client result;

			lock (_clientSync)
			{
				_nameToClient.TryGetValue(name, out result);
			}

			return result;
		}

		internal void Close()
		{
			// The socket is closed before clients are copied, so no new client can be added while
			// they are closed.
			// Mono on Linux refuses Shutdown on an unconnected UDP socket (ENOTCONN); Close still has to run.
			try { _socket.Shutdown(SocketShutdown.Both); } catch (SocketException) { }
			_socket.Close();

			List<Client> clients;
			lock (_clientSync)
			{
				// The maps are emptied before the clients are closed, so any RemoveClient they
				// trigger finds nothing left to remove.
				clients = new List<Client>(_addressToClient.Values);
				_addressToClient.Clear();
				_nameToClient.Clear();
			}
			foreach (Client client in clients)
			{
				client.Close();
			}
		}
		
		internal void CloseClient(Client receiver)
		{
			// Removed from both maps first, so a later packet from its address creates a new
			// client instead of reaching this one.
			RemoveClient(receiver);
			receiver.Close();
		}

		internal void OnClientConnected(Client client)
		{
			if (ClientConnected != null)
			{
				ClientConnected(this, new ClientConnectedEventArgs(client));
			}
		}
	}
}
