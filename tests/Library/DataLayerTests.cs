/*
 * Exercises the library's network layers over loopback. The tests cover a data server reached by
 * GALVONIACommClient that opens a radio-network process, and TCP server and client channels
 * wrapped in TripleDES or AES crypto channels. They also check TcpEndpoint reading a framed
 * message that arrives in pieces. Each test registers what it opens in ends, and Dispose disposes
 * these in registration order, ignoring exceptions, then the network process, then deletes the
 * link path. Ports are fixed per test, and Listening polls the system's active TCP listeners so no
 * client connects before its server listens.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using GALVONIA.Ethernet;
using GALVONIA.Net.Sockets;
using GALVONIA.Security.Cryptography;
using GALVONIA.WelraNor.DataLayer;
using GALVONIA.WelraNor.ProtocolLayer;
using GALVONIA.WelraNor.Utils;
using Xunit;

namespace Tests.Library
{
    /// <summary>
    /// The remote data server and client (DataLayer) on 127.0.0.1, reached through DataFactory, GALVONIACommClient, TCPFactory
    /// and CryptographyFactory; the server's function layer opens the radio-network stand-in.
    /// </summary>
    public class DataLayerTests : IDisposable
    {
        /// <summary>
        /// The path given to the radio-network process and to ConnectOMNetwork; Dispose deletes it.
        /// </summary>
        private const string Link = "/dev/ttyS56";
        /// <summary>
        /// Disposal order is registration order, so each test adds its server before its clients.
        /// </summary>
        private readonly List<IDisposable> ends = new List<IDisposable>();
        /// <summary>
        /// Only the radio-network test sets this, so Dispose checks it for null.
        /// </summary>
        private StandIn network;

        public void Dispose()
        {
            // servers first (a client that drops first can deadlock TCPServer.Dispose against the server
            // channel's error event); every server must stop: its listening thread would keep the run alive
            foreach (IDisposable end in ends)
                try { end.Dispose(); } catch (Exception) { }
            if (network != null)
                network.Dispose();
            File.Delete(Link);
        }

        /// <summary>The servers listen from their own thread: a client that comes before is refused for good.</summary>
        private static bool Listening(int port)
        {
            // Succeeds once any active listener has this port, and gives up after WaitFor's limit
            // of 5.
            return StandIn.WaitFor(() => IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners().Any(e => e.Port == port), 5);
        }

        [Fact]
        public void ARemoteClientConnectsTheServersRadioNetworkAndExchangesTelegrams()
        {
            network = new StandIn("radio_network/radio_network.py", "--link " + Link + " --device DON:10001");
            // a client that came before the server has no channel: its request is reported as an error, not taken as sent
            GALVONIACommClient early = new GALVONIACommClient(new ClientConfigImpl(IPAddress.Loopback, 25210, CryptographyFactory.CreatePlainCryptoSettings()));
            // Exactly one error is expected: the one request made before a server existed.
            int errors = 0;
            early.ErrorProvider += (s, e) => errors++;
            early.ConnectOMNetwork(Link, GALVONIA_BaudRate.Bd_115200);
            Assert.Equal(1, errors);
            IServerConfig serverConfig = DataFactory.CreateServerConfig();
            serverConfig.ListenPort = 25210;
            IDataServer server = DataFactory.CreateDataServer(serverConfig);
            ends.Add(server);
            // The early client is registered after the server, so it is disposed after it.
            ends.Add(early);
            Assert.True(Listening(25210));

            // the remote client asks its server to open the network (DataClientImpl opens only a local one)
            GALVONIACommClient client = new GALVONIACommClient(new ClientConfigImpl(IPAddress.Loopback, 25210, CryptographyFactory.CreatePlainCryptoSettings()));
            // The client is only used once its socket is connected.
            Assert.True(StandIn.WaitFor(() => client.SocketConnected, 10));
            ends.Add(client);
            bool connected = false;
            List<ITelegramType0> received = new List<ITelegramType0>();
            client.Connected += (s, e) => connected = true;
            // Telegrams arrive on a library thread, so every access to received takes the same
            // lock.
            client.ReceivedTelegram += (s, e) => { lock (received) received.Add((ITelegramType0)e.Telegram); };
            // The handlers are attached before the connect request, so the Connected event cannot
            // be missed.
            client.ConnectOMNetwork(Link, GALVONIA_BaudRate.Bd_115200);
            Assert.True(StandIn.WaitFor(() => connected, 20), "no CONNECT_RESPONSE");

            // the DON's power-on reaches the remote client as a telegram
            Assert.True(StandIn.WaitFor(() => { lock (received) return received.Any(t => t.SerialNumber == 10001 && t.Instruction == Type0_Instruction.GALVONIA_POWER_ON_INSTR); }, 20));
            ITelegramType0 powerOn;
            lock (received)
                powerOn = received.First(t => t.SerialNumber == 10001);
            // The DON's power-on telegram must carry exactly these three data bytes.
            Assert.Equal(new byte[] { 1, 5, 0x80 }, powerOn.TelegramData);

            // a screen telegram from the client reaches the DON
            ITelegramType0 screen = ProtocolFactory.CreateTelegramType0(10001, Type0_Instruction.ASCII_SCREEN_INSTR);
            ICommandList data = ProtocolFactory.CreateCommandList();
            // One command of four bytes. The network process logs it for device 10001 as a line
            // ending in 10 and the bytes in hex.
            data.Add(ProtocolFactory.CreateCommand(new byte[] { 0x1B, 0x43, 0x41, 0x42 }));
            screen.Data = data;
            client.Send(screen);
            Assert.True(StandIn.WaitFor(() => File.ReadAllLines(network.File("10001.txt")).Any(l => l.EndsWith(" 10 1b434142")), 10));
        }

        [Fact]
        public void TripleDesAndAesChannelsCarryDataEncryptedBothWays()
        {
            TripleDESKey tdesKey = TripleDESKey.CreateKey();
            AESKey aesKey = AESKey.CreateKey();
            ICryptoModuleFactory modules = CryptographyFactory.CreateCryptoModuleFactory();
            // The same exchange runs twice: TripleDES on port 25213, then AES on port 25214.
            foreach (bool aes in new[] { false, true })
            {
                ITCPServer tcpServer = TCPFactory.CreateTCPServer();
                ends.Add(tcpServer);
                List<byte> wire = new List<byte>();
                ICommChannel serverSide = null;
                tcpServer.ConnectionEstablished += (s, e) =>
                {
                    // This handler sits on the raw channel, before wrapping, so wire collects the
                    // bytes exactly as sent over TCP.
                    e.CommChannel.ReceivedData += (o, d) => { lock (wire) wire.AddRange(d.Data); };
                    // For TripleDES the server passes true and the client false; the AES channel
                    // takes the module alone.
                    serverSide = aes ? (ICommChannel)CryptographyFactory.CreateTransparentCryptoCommChannel(e.CommChannel, modules.CreateAESCryptoModule(aesKey))
                        : CryptographyFactory.CreateCryptoCommChannel(true, e.CommChannel, new ICryptoSettings[] { CryptographyFactory.CreateTripleDESSettings(tdesKey) });
                };
                tcpServer.Listen(25213 + (aes ? 1 : 0), new[] { IPAddress.Loopback });
                Assert.True(Listening(25213 + (aes ? 1 : 0)), "listening");
                ITCPClient tcpClient = TCPFactory.CreateTCPClient(IPAddress.Loopback, 25213 + (aes ? 1 : 0));
                ends.Add(tcpClient);
                ICommChannel clientSide = null;
                tcpClient.ConnectionEstablished += (s, e) => clientSide = aes
                    ? (ICommChannel)CryptographyFactory.CreateTransparentCryptoCommChannel(tcpClient, modules.CreateAESCryptoModule(aesKey))
                    : CryptographyFactory.CreateCryptoCommChannel(false, tcpClient, new ICryptoSettings[] { CryptographyFactory.CreateTripleDESSettings(tdesKey) });
                tcpClient.Connect();
                // Both wrapped channels must exist before their ReceivedData handlers can be
                // attached.
                Assert.True(StandIn.WaitFor(() => serverSide != null && clientSide != null, 10), "connected: " + (serverSide != null) + " " + (clientSide != null));

                string atServer = "", atClient = "";
                serverSide.ReceivedData += (s, e) => { lock (wire) atServer += Encoding.ASCII.GetString(e.Data); };
                clientSide.ReceivedData += (s, e) => { lock (wire) atClient += Encoding.ASCII.GetString(e.Data); };
                string telegram = "<telegram teleType=\"0\">0F27001030</telegram>";
                // The 44-character telegram is padded to 48 bytes, a multiple of both the 8-byte
                // TripleDES block and the 16-byte AES block.
                clientSide.SendData(Encoding.ASCII.GetBytes(telegram.PadRight(48)));
                Assert.True(StandIn.WaitFor(() => { lock (wire) return atServer.Contains(telegram); }, 10), "server got: " + atServer);
                serverSide.SendData(Encoding.ASCII.GetBytes("answer".PadRight(16)));
                Assert.True(StandIn.WaitFor(() => { lock (wire) return atClient.Contains("answer"); }, 10), "client got: " + atClient);
                lock (wire)
                    Assert.DoesNotContain("teleType", Encoding.ASCII.GetString(wire.ToArray()));
            }
        }

        [Fact]
        public void TripleDesServerDataSentDuringTheHandshakeReachesTheClient()
        {
            TripleDESKey key = TripleDESKey.CreateKey();
            ITCPServer tcpServer = TCPFactory.CreateTCPServer();
            ends.Add(tcpServer);
            // the server (master) sends before the handshake is through: the data waits in its output buffer
            tcpServer.ConnectionEstablished += (s, e) => CryptographyFactory.CreateCryptoCommChannel(true, e.CommChannel,
                new ICryptoSettings[] { CryptographyFactory.CreateTripleDESSettings(key) }).SendData(Encoding.ASCII.GetBytes("early"));
            tcpServer.Listen(25215, new[] { IPAddress.Loopback });
            Assert.True(Listening(25215), "listening");
            ITCPClient tcpClient = TCPFactory.CreateTCPClient(IPAddress.Loopback, 25215);
            ends.Add(tcpClient);
            string atClient = "";
            // The client wraps its side in the same TripleDES settings with false and reads what
            // the server sent before the handshake finished.
            tcpClient.ConnectionEstablished += (s, e) => CryptographyFactory.CreateCryptoCommChannel(false, tcpClient,
                new ICryptoSettings[] { CryptographyFactory.CreateTripleDESSettings(key) }).ReceivedData += (o, d) => { lock (ends) atClient += Encoding.ASCII.GetString(d.Data); };
            tcpClient.Connect();
            Assert.True(StandIn.WaitFor(() => { lock (ends) return atClient.Contains("early"); }, 10), "client got: " + atClient);
        }

        [Fact]
        public void AesChannelCarriesAMessageLongerThanOneRead()
        {
            AESKey key = AESKey.CreateKey();
            ICryptoModuleFactory modules = CryptographyFactory.CreateCryptoModuleFactory();
            ITCPServer tcpServer = TCPFactory.CreateTCPServer();
            ends.Add(tcpServer);
            string atServer = "";
            List<ICommChannel> channels = new List<ICommChannel>();
            tcpServer.ConnectionEstablished += (s, e) =>
            {
                ICommChannel serverSide = CryptographyFactory.CreateTransparentCryptoCommChannel(e.CommChannel, modules.CreateAESCryptoModule(key));
                serverSide.ReceivedData += (o, d) => { lock (channels) atServer += Encoding.ASCII.GetString(d.Data); };
                lock (channels) channels.Add(serverSide);
            };
            tcpServer.Listen(25216, new[] { IPAddress.Loopback });
            Assert.True(Listening(25216), "listening");
            ITCPClient tcpClient = TCPFactory.CreateTCPClient(IPAddress.Loopback, 25216);
            ends.Add(tcpClient);
            ICommChannel clientSide = null;
            // Both sides use one AES key, and the server side is recorded in channels once
            // created.
            tcpClient.ConnectionEstablished += (s, e) => clientSide = CryptographyFactory.CreateTransparentCryptoCommChannel(tcpClient, modules.CreateAESCryptoModule(key));
            tcpClient.Connect();
            Assert.True(StandIn.WaitFor(() => { lock (channels) return clientSide != null && channels.Count == 1; }, 10), "connected");

            // 2048 bytes come to the server in reads of at most 1024 bytes, each decrypted by itself
            string text = string.Concat(Enumerable.Range(0, 128).Select(i => i.ToString("D15") + ";"));
            clientSide.SendData(Encoding.ASCII.GetBytes(text));
            // The wait only ensures enough bytes arrived; the comparison then checks their order
            // and content.
            Assert.True(StandIn.WaitFor(() => { lock (channels) return atServer.Length >= text.Length; }, 10), "server got " + atServer.Length + " bytes");
            lock (channels)
                Assert.Equal(text, atServer);
        }

        [Fact]
        public void TcpEndpointReadsAHeaderAndPayloadThatArriveInPieces()
        {
            // Port 0 lets the system pick a free port, which LocalEndpoint then reports.
            TcpListener sol = new TcpListener(IPAddress.Loopback, 0);
            sol.Start();
            try
            {
                // as Client does after a SOL's GO: connect to the SOL's TCP port
                TcpEndpoint endpoint = new TcpEndpoint((IPEndPoint)sol.LocalEndpoint);
                List<byte[]> received = new List<byte[]>();
                // Data is copied with ToArray so later reads cannot change what was recorded.
                endpoint.Received += (s, e) => { lock (received) received.Add(e.Data.ToArray()); };
                bool disconnected = false;
                endpoint.Disconnected += (s, e) => disconnected = true;
                endpoint.Connect();
                // The endpoint connects first; the accepted socket then stands for the other side.
                using (Socket conn = sol.AcceptSocket())
                {
                    // NoDelay and the 200 ms pause send each piece on its own, so the header and
                    // the payload are split across reads.
                    conn.NoDelay = true;
                    // header { HERMES_DATA, 0, length 6 } and payload, each in two TCP segments
                    foreach (byte[] piece in new[] { new byte[] { 1, 0 }, new byte[] { 6, 0 }, new byte[] { 10, 11, 12 }, new byte[] { 13, 14, 15 } })
                    {
                        conn.Send(piece);
                        Thread.Sleep(200);
                    }
                    // All six payload bytes must come as one Received event, with no disconnect on
                    // the partial reads.
                    Assert.True(StandIn.WaitFor(() => { lock (received) return received.Count == 1; }, 5), "disconnected: " + disconnected);
                    lock (received)
                        Assert.Equal(new byte[] { 10, 11, 12, 13, 14, 15 }, received[0]);
                    Assert.False(disconnected);
                }
                endpoint.Close();
            }
            finally
            {
                // The listener stops even when an assertion fails.
                sol.Stop();
            }
        }
    }
}
