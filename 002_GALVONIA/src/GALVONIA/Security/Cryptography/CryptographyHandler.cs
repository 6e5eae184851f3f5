using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using GALVONIA.Net.Sockets;
using GALVONIA.Collections;

namespace GALVONIA.Security.Cryptography
{
	/// <summary>
	///		<p>
	///		The central class of this namespace. It establishes a secure connection between a <see cref="ClientCommChannel"/> and a <see cref="IClientCommChannel"/>.
	///		Additionally it handles the encryption and decryption of the data.
	///		</p>
	///		<p>
	///			 To establish a secure connection the following handshake procedure is necessary (example):
	///		</p>
	///		<ol type="1">
	///		<li> SLAVE sends "HALLO MASTER/1.0\n\n" (repeated until the MASTER answers)</li>
	///		<li> MASTER sends "HALLO SLAVE\n\n"</li>
	///		<li> SLAVE sends the names of all supported <see cref="CryptographyLevel"/>s, one per line, followed by an empty line</li>
	///		<li> MASTER sends the highest level both sides support, e.g. "TRIPLE_DES ACK\n\n"</li>
	///		<li> Both sides exchange "GO\n\n" using the selected <see cref="ICryptographyModule"/></li>
	///		</ol>
	///		<p>
	///		Now all the data is encrypted/decrypted by the <see cref="ICryptographyModule"/>. the <see cref="ClientCommChannel"/> doesn't get the original data, it get the data
	///		"sandwitched" as "DATA CHANNEL DATA\ndataLength={data.Length}\n" + DATA. This seem a little bit strange, but in this way the string searchPhrases of
	///		the above handshake and the DataChannel of the client/server will not interspect if they are transported on the same physical connection (e.g. TCP connection port 80).
	///		</p>
	/// </summary>
	/// <remarks>
	///		Only PLAIN and TripleDES are supported.<br></br>
	///		IV ist created with 8 bytes, key has a lenght of 24 byte.<br></br>
	///		Combined with the encryption the data of 1 packet must be(!) a multiple of 8 bytes long, otherwise exceptions will occur.
	///		Therefore padding may be necessary outside of this class.
	/// </remarks>
	internal class CryptographyHandler : ClientCommChannel
	{
		private static new NLog.Logger _logger = NLog.LogManager.GetLogger(typeof(CryptographyHandler).FullName);

		/// <summary>
		/// The values rise in handshake order. Only GO_RECEIVED lets SendData frame and encrypt; in
		/// every other state outgoing data is only queued.
		/// </summary>
		private enum ConnectState
		{
			NOT_STARTED=0,
			HALLO_PROCESSED=5,
			PROTOCOL_REQUESTED=10,
			PROTOCOL_ACK_SENT=15,
			GO_SENT=20,
			GO_RECEIVED=25
		};

		private const int bufferSize = 4096;

		/// <summary>
		/// A frame is this prefix, the body length in decimal digits, "\n", then the body. A 5-byte
		/// body gets the prefix "DATA CHANNEL DATA\ndataLength=5\n". The prefix is 29 characters
		/// before the digits.
		/// </summary>
		private const string	_searchPhraseDataChannel	= "DATA CHANNEL DATA\ndataLength=";

		/// <summary>
		/// Every handshake message ends in an empty line ("\n\n"). The byte arrays built from these
		/// strings are ASCII.
		/// </summary>
		private const string	_searchPhrase_HALLO_MASTER	= "HALLO MASTER/1.0\n\n";
		private const string	_searchPhrase_HALLO_SLAVE	= "HALLO SLAVE\n\n";
		private const string	_searchPhrase_QUIT			= "QUIT\n\n";
		private const string	_searchPhrase_GO			= "GO\n\n";

		private ICryptoModuleFactory _factory					= null;
		private ICommChannel		 _usedCommChannel			= null;
		private ICryptographyModule	 _cryptoModule				= null;
		private bool				 _isMaster					= false;
		private CryptographyLevel	 _usedCryptoLevel			= CryptographyLevel.PLAIN;
		private ConnectState		 _connectionState			= ConnectState.NOT_STARTED;
		private ICryptoSettings[]		 _settings				= null;
		private byte[]				 _supportedProtocolls		= null;
		private ICryptoSettings			 _activeSettings			= null;
		
		private bool				_disposed					= false;

		private readonly byte[]		_quitData					= null;
		private readonly byte[]		_halloSlaveData				= null;
		private readonly byte[]		_halloMasterData			= null;
		private readonly byte[]		_GOData						= null;

		/// <summary>
		/// lock(_inBuffer) also guards _inDeCryptedBuffer; every access to either buffer is made
		/// under that lock.
		/// </summary>
		private ByteCollection _inBuffer = new ByteCollection(bufferSize);
		private ByteCollection _inDeCryptedBuffer = new ByteCollection(bufferSize);
		private ByteCollection _outBuffer = new ByteCollection(bufferSize);

		/// <summary>
		///		Constructor.
		/// </summary>
		/// <param name="settings">The crypto settings supported by this side of the connection.</param>
		/// <param name="factory">Depends on the implemented CryptoModuleFactory, new
		/// algorithms have to implement this. </param>
		/// <param name="channelMaster">Is a master if it receives the first searchPhrase "HALLO MASTER". Should
		///			be 'true' if connected to a server. Should be 'false' is used as server</param>
		/// <param name="commChannel">Underlying communication channel the CryptographyHandler uses to
		///			transceive his data, e.g. a TCP connection or so</param>
		public CryptographyHandler(bool channelMaster ,ICommChannel commChannel,  ICryptoSettings[] settings, ICryptoModuleFactory factory)
		{
			try
			{
				if (_logger.IsDebugEnabled)
					_logger.Debug("CryptographyHandler start");

				#region initialize search phrases
				_quitData = Encoding.ASCII.GetBytes(_searchPhrase_QUIT);
				_halloSlaveData = Encoding.ASCII.GetBytes(_searchPhrase_HALLO_SLAVE);
				_halloMasterData = Encoding.ASCII.GetBytes(_searchPhrase_HALLO_MASTER);
				_GOData = Encoding.ASCII.GetBytes(_searchPhrase_GO);
				#endregion

				_settings = settings;
				_isMaster = channelMaster;
				_factory = factory;

				Debug.Assert( commChannel != null );
				_usedCommChannel = commChannel;		// contains the CommChannel, which the CryptographyHandler uses to send and receive

				// Builds the slave's reply to HALLO SLAVE from the enum names. Settings PLAIN and
				// TRIPLE_DES give "PLAIN\nTRIPLE_DES\n\n". A null settings array throws here, and
				// the exception is logged and rethrown.
				StringBuilder sb = new StringBuilder(128);
				for(int i=0;i<settings.Length;i++)
				{
					sb.Append(settings[i].CryptoLevel);
					sb.Append("\n");
				}
				sb.Append("\n");

				string supported = sb.ToString();
				_supportedProtocolls = Encoding.ASCII.GetBytes( supported );
				if (_logger.IsInfoEnabled)
					_logger.Info("CryptographyHandler master={0} \r\nCryptographyHandler supported crypto modules: {1}", _isMaster, supported);

				// Starts with the plain module, so handshake bytes sent before negotiation are not
				// transformed.
				_cryptoModule = _factory.CreatePlainCryptoModule();

				//register eventhandler of the underlying commChannel
				_usedCommChannel.ReceivedData += new ReceivedDataEventHandler(commChannel_ReceivedData);
				
				//if the underlying commChannel is a client channel register the connectorError/shutdown events of the channel
				try
				{
					// Only IClientCommChannel gets the error and shutdown events. Any exception
					// while registering them is swallowed.
					if(_usedCommChannel is IClientCommChannel )
					{
						((IClientCommChannel)_usedCommChannel).ConnectionError += new ConnectionErrorEventHandler(CryptographyHandler_ConnectionError);
						((IClientCommChannel)_usedCommChannel).ShutDown += new ShutDownEventHandler(CryptographyHandler_ShutDown);
						((IClientCommChannel)_usedCommChannel).ShuttingDown += new ShuttingDownEventHandler(CryptographyHandler_ShuttingDown);
					}
				}
				catch(Exception)
				{}

				// send a ping searchPhrase to the server (uncrypted), so it will start
				// searching for a connection from the client
				if (!_isMaster) // == master is the server, slave the client
					ThreadPool.QueueUserWorkItem(new WaitCallback(StartConnection));


				if (_logger.IsDebugEnabled)
					_logger.Debug("CryptographyHandler end");
			}
			catch (Exception e)
			{
				_logger.FatalException("CryptographyHandler " + e.Message, e);
				throw;
			}
		} 

		
		/// <summary>
		/// Sends the "HALLO MASTER" message to the server until the handshake has started
		/// </summary>
		/// <param name="state"></param>
		private void StartConnection(object state)
		{
			if (_logger.IsInfoEnabled)
				_logger.Debug("StartConnection start");

			// Makes up to 10 attempts, one second apart. Each second is polled in 100 ms steps, so
			// resending stops within about 100 ms once the state leaves NOT_STARTED. After about
			// 10 s it stops without any signal.
			int onSecIntervalls = 1000;
			
			for(int i=0; i<10; i++)
			{
				if(_connectionState == ConnectState.NOT_STARTED)
				{
					_logger.Info("StartConnection: Repeat the start message.");
					SendDataPlain( _halloMasterData );
				}
				else
					break;

				for(int j=0; j<10; j++)
				{
					Thread.Sleep(onSecIntervalls/10);
					if( _connectionState != ConnectState.NOT_STARTED )
					{
						break;
					}
				}
			}
			if (_logger.IsInfoEnabled)
				_logger.Debug("StartConnection end");
		}


		/// <summary>
		///		<p>Level of encrytion used. May change over the lifetime of a CrpyographyHandler instance.</p>
		/// </summary>
		public CryptographyLevel UsedLevel
		{
			get
			{
				return _usedCryptoLevel;
			}
		}


		/// <summary>
		///		Returns the <see cref="ICommChannel"/> underlying the CryptographyHandler.
		/// </summary>
		public ICommChannel CommChannel
		{
			get
			{
				return _usedCommChannel;
			}
		}	
			
			
			
		#region IClientCommChannel Members
		/// <summary>
		///		Sends <paramref name="data"/> securely to the underlying <see cref="IClientCommChannel"/>.
		/// </summary>
		/// <param name="data"></param>
		public override void SendData(byte[] data)
		{
			try
			{
				// Data sent before GO_RECEIVED waits in _outBuffer. The first framed send prepends
				// everything queued, so queued and new bytes go out in one frame, in call order.
				if(_connectionState == ConnectState.GO_RECEIVED)
				{
					if(_outBuffer != null)
					{
						MemoryStream sdms = null;
						lock(_outBuffer)
						{
							// The body is the queued bytes plus the new bytes. 3 queued and 5 new
							// give bodySize 8 and the prefix "...dataLength=8\n".
							int bodySize =_outBuffer.Count + data.Length;
							byte[] secureMessagePrefix = Encoding.ASCII.GetBytes( _searchPhraseDataChannel + bodySize + "\n" );
							// Used only as the initial capacity of the MemoryStream, which grows
							// as needed when the length digits are written.
							int messageLength =_searchPhraseDataChannel.Length + bodySize + 1 ;
							sdms = new MemoryStream(messageLength);
							sdms.Write( secureMessagePrefix, 0, secureMessagePrefix.Length );
							sdms.Write( _outBuffer.GetBytes(), 0, _outBuffer.Count);
							sdms.Write(data,0,data.Length);
							sdms.Flush();
							_outBuffer.Clear();
						}

						// The whole frame, prefix included, is encrypted as one block of data. The
						// send happens outside the _outBuffer lock.
						SendDataPlain( _cryptoModule.Encrypt( sdms.ToArray() ) );
						sdms.Close();
					}
					else if(_disposed)
						throw new ObjectDisposedException("GALVONIA.Security.Cryptography.CryptographyHandler", "The IClientCommChannel is already disposed.");
				}
				else
				{
					if(_outBuffer != null)
					{
						lock(_outBuffer)
						{
							_outBuffer.Add(data);
						}
					}
				}
			}
			catch (Exception e)
			{
				// All exceptions are logged and not rethrown, so callers get no failure signal.
				_logger.FatalException("SendData " + e.Message, e);
			}
		}


		/// <summary>
		///		Used to send unencrypted data. Used for the protocol establishment.
		///		Should no be used exept the above.
		/// </summary>
		private void SendDataPlain(byte[] data)
		{
			_logger.Debug("CryptographyHandler.SendDataPlain start");

			try
			{
				// Once Dispose has nulled _usedCommChannel, plain sends do nothing. Send
				// exceptions are logged and swallowed.
				if(_usedCommChannel!=null)
				{
					_usedCommChannel.SendData( data );
				}
			}
			catch(Exception e)
			{
				_logger.Fatal("CryptographyHandler.SendDataPlain Exception={0}", e);
			}

			_logger.Debug("CryptographyHandler.SendDataPlain end");
		}


		/// <summary>
		///		Needed for the protocol establishment
		/// </summary>
		private static int SearchStringInByteArray(ByteCollection data, string searchPhrase, int startIndex, int count, Encoding enc)
		{
			try
			{
				// Returns -1 for empty data, for no match, for a match cut off by the end of the
				// data, and for any exception.
				if(data.Count == 0) return -1;
				byte[] searchPhraseData = enc.GetBytes( searchPhrase );
				// count is an end index, not a length. -1 means "to the end": it is less than
				// Count, so endIdx becomes -1 and is then reset to data.Count.
				int endIdx = count < data.Count ? count : data.Count;
				if(endIdx == -1) endIdx = data.Count;
				for(int i=startIndex; i<endIdx; i++)
				{
					if(data[i] == searchPhraseData[0])
					{
						int j=0;
						for(; j<searchPhraseData.Length; j++)
						{
							// A partial match that reaches the end of the data returns -1 at once.
							// Any later start has even less room, so it could not match either.
							if( (i+j) < data.Count)
							{
								if(data[i+j] != searchPhraseData[j])
									break;
							}
							else
								return -1;
						}
						if( j == searchPhraseData.Length)
							return i;
					}
				}
			}
			catch(Exception e)
			{
				_logger.Fatal("CryptographyHandler.SearchStringInByteArray {0}", e);
			}
			return -1;
		}


		/// <summary>
		///		Needed for the protocol establishment
		/// </summary>
		private static int SearchStringInByteArray(ByteCollection data, string searchPhrase, int startIndex, int count)
		{
			// ASCII is the default because every phrase and every length field is ASCII.
			return CryptographyHandler.SearchStringInByteArray( data, searchPhrase, startIndex, count, Encoding.ASCII);
		}


		/// <summary>
		///		Needed for the protocol establishment
		/// </summary>
		private static int SearchStringInByteArray(ByteCollection data, string searchPhrase)
		{
			return CryptographyHandler.SearchStringInByteArray( data, searchPhrase, 0, -1 ) ;
		}


		/// <summary>
		///		Handles received data by the underlying <see cref="ICommChannel"/>.
		///		<br>Establishes the negotiated communication if client/master searchPhrase is received.
		///		</br>
		/// </summary>
		private void commChannel_ReceivedData(object sender, ReceivedDataEventArgs e)
		{
			_logger.Debug("CryptographyHandler.commChannel_ReceivedData start");

			if (!_disposed)
			{
				try
				{
					// Despite the name, this holds byte counts, not a ConnectState.
					int ConnectStateReceived = 0;

					// append new received data to private data buffer
					if( _inBuffer != null )
					{
						// Each chunk is appended before parsing. The handshake states read the
						// whole accumulated buffer, so a message split across reads completes on a
						// later call.
						lock(_inBuffer)
						{
							_inBuffer.Add( e.Data );
						}
					}

					if(_connectionState != ConnectState.GO_RECEIVED)
					{
						bool wasStateProcessed = false;

						byte[] receivedData = null;
						if( _inBuffer != null )
						{
							lock(_inBuffer)
							{
								receivedData = _inBuffer.GetBytes();
							}
						}
						// is this HALLO MASTER resp. HALLO SLAVE
						if(_connectionState == ConnectState.NOT_STARTED)
						{
							if (_logger.IsInfoEnabled)
								_logger.Info("commChannel_ReceivedData.ConnectState.NOT_STARTED.");

							// The master waits for HALLO MASTER and answers HALLO SLAVE. The slave
							// waits for HALLO SLAVE and answers with its level list. If the phrase
							// is absent, wasStateProcessed stays false and the reset below runs.
							string input = Encoding.ASCII.GetString( receivedData, 0, receivedData.Length );
							Debug.WriteLine("commChannel_ReceivedData - data=" + input);

							string expect = _searchPhrase_HALLO_SLAVE;
							byte[] reply = _supportedProtocolls;
							if(_isMaster)
							{
								expect = _searchPhrase_HALLO_MASTER;
								reply = _halloSlaveData;
							}
							if( input.IndexOf( expect ) > -1 )
							{
								// The state changes before the reply is sent, which also stops
								// StartConnection from repeating HALLO MASTER.
								_connectionState = ConnectState.HALLO_PROCESSED;
								if( _inBuffer != null )
								{
									lock(_inBuffer)
									{
										_inBuffer.Clear();
									}
								}
								SendDataPlain( reply );

								if(!_isMaster)
									_connectionState = ConnectState.PROTOCOL_REQUESTED;

								wasStateProcessed = true;
							}

						}
						else if(_connectionState == ConnectState.HALLO_PROCESSED)
						{
							if(_isMaster)
							{
								MemoryStream ms = new MemoryStream( receivedData );
								StreamReader sr = new StreamReader(ms,Encoding.ASCII);
								// The received data should be the CRYPTO levels supported by the slave.
								// The highest level supported by both sides is selected.

								GALVONIA.Collections.StringCollection SlaveSend = new GALVONIA.Collections.StringCollection();	
								// Reads the slave's list as one level name per line. Each line
								// must equal an enum name exactly.
								for(string input = sr.ReadLine(); input !=null; input = sr.ReadLine() )
								{
									SlaveSend.Add(input);
								}
								
								int slaveCryptoLevel = -1;
					
								// Chooses the common level with the greatest numeric enum value;
								// on equal values the earlier setting wins. Its settings become
								// _activeSettings for this connection.
								for(int i=0; i<_settings.Length; i++)
								{
									for(int j=0; j<SlaveSend.Count; j++ )
									{
										if( _settings[i].CryptoLevel.ToString() == SlaveSend[j] && slaveCryptoLevel < (int)_settings[i].CryptoLevel)
										{
											_usedCryptoLevel = _settings[i].CryptoLevel;
											slaveCryptoLevel = (int)_settings[i].CryptoLevel;
											_activeSettings = _settings[i]; // So a server can use different settings for each client
										}
									}
								}

								// -1 means no common level, which falls to default and triggers
								// the reset below.
								switch(slaveCryptoLevel)
								{
									#region None
									// With PLAIN the master sends ACK and GO together and goes
									// straight to GO_SENT. It then waits for the slave's GO the
									// same way the slave does.
									case (int)CryptographyLevel.PLAIN:
					
										SendDataPlain(Encoding.ASCII.GetBytes( "PLAIN ACK\n\n" ) );
										_connectionState = ConnectState.PROTOCOL_ACK_SENT;

										SendDataPlain(_GOData);

										_cryptoModule = _factory.CreatePlainCryptoModule();

										_connectionState = ConnectState.GO_SENT;

										if( _inBuffer != null )
										{
											lock(_inBuffer)
											{
												_inBuffer.Clear();
											}
										}

										wasStateProcessed = true;
										break;
										#endregion
									#region triple DES
									// With TRIPLE_DES the master switches modules after the plain
									// ACK, then waits in PROTOCOL_ACK_SENT for the slave's
									// encrypted GO before sending its own. The key is never
									// transmitted, so both sides must be configured with the same
									// TripleDESKey.
									case (int)CryptographyLevel.TRIPLE_DES:
					
										SendDataPlain(Encoding.ASCII.GetBytes( "TRIPLE_DES ACK\n\n" ) );
										_connectionState = ConnectState.PROTOCOL_ACK_SENT;
										//key created by TCP server

										TripleDESKey key = ((ITripleDESSettings)_activeSettings).Key;
										_cryptoModule = _factory.CreateTripleDESCryptoModule( key );

										if( _inBuffer != null )
										{
											lock(_inBuffer)
											{
												_inBuffer.Clear();
											}
										}

										wasStateProcessed = true;
				
										break;
									#endregion
									#region default
									default:
										wasStateProcessed = false;
				
										break;
									#endregion
								}
							}
						}
						else if(_connectionState == ConnectState.PROTOCOL_ACK_SENT && _isMaster)
						{
							// Everything pending is decrypted into _inDeCryptedBuffer. Fewer than
							// 4 bytes ("GO\n\n") means keep waiting. If the first 4 bytes are not
							// GO, the reset runs.
							int l = 0;
							if( _inBuffer != null )
							{
								lock(_inBuffer)
								{
									_inDeCryptedBuffer.Add( _cryptoModule.Decrypt( _inBuffer.GetBytes() ) );
									_inBuffer.Clear();
									l = _inDeCryptedBuffer.Count;
								}
							}

							int GO_COMMAND_LENGTH = _searchPhrase_GO.Length;
							if( l >= GO_COMMAND_LENGTH )
							{
								string input = "";
								if( _inBuffer != null )
								{
									lock(_inBuffer)
									{
										input = Encoding.ASCII.GetString( _inDeCryptedBuffer.GetBytes(), 0, l );
									}
								}

								_logger.Debug("CryptographyHandler.ReceivedData (PROTOCOL_ACK_SENT) - input=" + input);

								if( input.Substring( 0, GO_COMMAND_LENGTH ) ==  _searchPhrase_GO )
								{
									_connectionState = ConnectState.GO_RECEIVED;
									if( _inBuffer != null )
									{
										lock(_inBuffer)
										{
											// Bytes after GO stay in _inDeCryptedBuffer and are
											// handled as frames by the loop below.
											_inDeCryptedBuffer.RemoveRange(0, GO_COMMAND_LENGTH);
										}
									}

									// The master answers with its own encrypted GO. The empty
									// SendData then flushes _outBuffer as the first frame; if
									// nothing was queued, that frame is empty.
									SendDataPlain( _cryptoModule.Encrypt( _GOData ) );

									SendData( new byte[] {} );

									wasStateProcessed = true;
								}
							}
							else
								wasStateProcessed = true;
						}
						else if(_connectionState == ConnectState.PROTOCOL_REQUESTED && !_isMaster)
						{
							// The slave waits until " ACK\n\n" appears. Until then
							// wasStateProcessed is true, so the buffer is kept and the next read
							// is awaited.
							byte[] c = null;
							if( _inBuffer != null )
							{
								lock(_inBuffer)
								{
									c = _inBuffer.GetBytes();
								}
							}

							string input = Encoding.ASCII.GetString( c, 0, c.Length );

							int slaveCryptoLevel = -1;
						
							if(input.IndexOf(" ACK\n\n") != -1)
							{
								int cLevelLength = -1;
								//search for the protocols
								for(int i=0; i<_settings.Length; i++)
								{
									// Takes the first local setting, in settings order, whose
									// level name occurs anywhere in the reply.
									cLevelLength = input.IndexOf( _settings[i].CryptoLevel.ToString() );
									if(cLevelLength != -1)
									{
										if( _inBuffer != null )
										{
											lock(_inBuffer)
											{
												_inBuffer.Clear();
											}
										}
										slaveCryptoLevel = (int) _settings[i].CryptoLevel;
										_activeSettings = _settings[i];
										break;

									}
								}
							
								switch(slaveCryptoLevel)
								{
									case (int)CryptographyLevel.PLAIN:
										_cryptoModule = _factory.CreatePlainCryptoModule();
										SendDataPlain( _cryptoModule.Encrypt(_GOData) );
										_connectionState = ConnectState.GO_SENT;
										wasStateProcessed = true;
										break;
	
									case (int)CryptographyLevel.TRIPLE_DES:
										//key etc. created by the TCP client
										TripleDESKey key = ((ITripleDESSettings)_activeSettings).Key;
										_cryptoModule = _factory.CreateTripleDESCryptoModule( key );
										SendDataPlain( _cryptoModule.Encrypt(_GOData) );
										_connectionState = ConnectState.GO_SENT;
										wasStateProcessed = true;
										break;

									default:
										wasStateProcessed = false;	
										break;
								}
							}
							else
							{
								wasStateProcessed = true;
							}

						}
						else if(_connectionState == ConnectState.GO_SENT)
						{
							// Used by both roles under PLAIN and by the slave under TRIPLE_DES.
							// Fewer than 4 decrypted bytes, or bytes other than GO, leave
							// wasStateProcessed false, so the reset below runs.
							int l = 0;
							if( _inBuffer != null )
							{
								lock(_inBuffer)
								{
									_inDeCryptedBuffer.Add( _cryptoModule.Decrypt( _inBuffer.GetBytes() ) );
									_inBuffer.Clear();
									l = _inDeCryptedBuffer.Count;
								}
							}

							int GO_COMMAND_LENGTH = _searchPhrase_GO.Length;
							if( l >= GO_COMMAND_LENGTH )
							{
								if( _inBuffer != null )
								{
									lock(_inBuffer)
									{
										string input = Encoding.ASCII.GetString( _inDeCryptedBuffer.GetBytes(), 0, GO_COMMAND_LENGTH );
										if( input ==  _searchPhrase_GO )
										{
											_connectionState = ConnectState.GO_RECEIVED;
											_inDeCryptedBuffer.RemoveRange(0, GO_COMMAND_LENGTH);

											wasStateProcessed = true;

											if(_connectionState == ConnectState.GO_RECEIVED)
												SendData( new byte[] {} );

										}
										else
											_logger.Error("CryptographyHandler.ReceivedData failed to parse GO command. Imput was "+input);
									}
								}
							}
						}

						// if connection state couldn't be processed in one of this states/this data, abort connection
						if(wasStateProcessed == false)
						{
							// Resets the handshake: queued outgoing data and decrypted bytes are
							// dropped. Only the last 18 raw bytes (the length of HALLO MASTER) are
							// kept, so a phrase split across reads can still match.
							_connectionState = ConnectState.NOT_STARTED;
							if( _inBuffer != null )
							{
								lock(_inBuffer)
								{
									// remove some data, to be sure, that we don't store gb. of wrong received data
									// and e.g. the CRYPTO ACK indication won't arrive with the character of the "wrong data"
									_inBuffer.RemoveRange(0, _inBuffer.Count-_searchPhrase_HALLO_MASTER.Length);
									_inDeCryptedBuffer.Clear();
								}
							}
							if( _outBuffer != null )
							{
								lock(_outBuffer)
								{
									_outBuffer.Clear();
								}
							}
						}
					}

					// read all bufferd data from data receive buffer
					ConnectStateReceived = 0;
					_logger.Debug("CryptographyHandler.commChannel_ReceivedData 2; connState=" + _connectionState.ToString());
					if( _inBuffer != null )
					{
						lock(_inBuffer)
						{
							ConnectStateReceived = _inBuffer.Count;
						}
					}
					// && binds tighter than ||. The loop runs when GO_RECEIVED has new raw bytes,
					// or whenever decrypted bytes are pending, in any state.
					if(_connectionState == ConnectState.GO_RECEIVED && ConnectStateReceived > 0 || _inDeCryptedBuffer.Count > 0)
					{
						// decrypt the received/stored data
						if( _inBuffer != null )
						{
							lock(_inBuffer)
							{
								_inDeCryptedBuffer.Add( _cryptoModule.Decrypt( _inBuffer.GetBytes() ) );
								_inBuffer.Clear();
							}
						}
						
						// Extracts one complete frame per pass and raises ReceivedData with only
						// its body. It stops when the prefix, the length line or the body is
						// incomplete.
						for( ;;)
						{
							// search for opening search term "DATA CHANNEL DATA"
							int dataChannelStartIdx = -1;
							ConnectStateReceived = -1;
							if( _inBuffer != null )
							{
								lock(_inBuffer)
								{
									dataChannelStartIdx = CryptographyHandler.SearchStringInByteArray(  _inDeCryptedBuffer, _searchPhraseDataChannel );
									ConnectStateReceived = _inDeCryptedBuffer.Count;
								}
							}
							if(dataChannelStartIdx > -1)
							{
								byte[] data = null;
								if( _inBuffer != null )
								{
									lock(_inBuffer)
									{
										data = _inDeCryptedBuffer.GetBytes();
									}
								}
								// Moves the index to the first length digit. For "DATA CHANNEL
								// DATA\ndataLength=5\nhello" at index 0: the digit is at 29, "\n"
								// at 30, and the body at 31..35, so 36 bytes are removed.
								dataChannelStartIdx += _searchPhraseDataChannel.Length;

								int dataChannelDataStartIdx = -1;
								ConnectStateReceived = -1;
								if( _inBuffer != null )
								{
									lock(_inBuffer)
									{
										dataChannelDataStartIdx = CryptographyHandler.SearchStringInByteArray( _inDeCryptedBuffer, "\n", dataChannelStartIdx, -1);
										ConnectStateReceived = _inDeCryptedBuffer.Count;
									}
								}

								if(dataChannelDataStartIdx == -1)
								{
									break;
								}
								// search for data length term e.g. "DATA CHANNEL DATA\ndataLength=X\n"
								string input = Encoding.ASCII.GetString( data, dataChannelStartIdx, dataChannelDataStartIdx-dataChannelStartIdx );
								// Non-digit text makes Convert.ToInt32 throw FormatException. The
								// catch below logs it and asserts.
								int bodySize = Convert.ToInt32(input);
								// ConnectStateReceived is the decrypted buffer length read during
								// the newline search. The RemoveRange below also drops any bytes
								// before the prefix. e is reused: its Data is replaced with the
								// body, and the underlying channel stays the sender.
								if(ConnectStateReceived >= dataChannelDataStartIdx+1+bodySize)
								{
									// ok, now we have the data
									MemoryStream ms = new MemoryStream( data, dataChannelDataStartIdx+1, bodySize);

									if( _inBuffer != null )
									{
										lock(_inBuffer)
										{
											// remove the whole thing out of the receive buffer
											_inDeCryptedBuffer.RemoveRange(0, dataChannelDataStartIdx+1+bodySize);
										}
									}

									// restore received data
									e.Data = ms.ToArray();
									// rise event
									RiseReceivedDataEvent( sender, e );
								}
								else
								{
									// no complete CommChannel packet in clients buffer
									break;
								}
							}
							else
							{
								// nothing found
								if(ConnectStateReceived > _searchPhraseDataChannel.Length)
								{
									// No prefix was found, so only the last 29 bytes are kept. A
									// prefix split across reads can then still match.
									if( _inBuffer != null )
									{
										lock(_inBuffer)
										{
											// remove some data, to be sure, that we don't store gb. of wrong received data
											_inDeCryptedBuffer.RemoveRange(0, _inDeCryptedBuffer.Count-_searchPhraseDataChannel.Length);
										}
									}
								}
								break;
							}
						}
					}
				}
				catch (Exception exc)
				{
					_logger.FatalException("_commChannel_ReceivedData " + exc.Message, exc);
					Debug.WriteLine("CryptoCommChannel._commChannel_ReceivedData exeption:" + exc.Message);
					// Debug.Assert(false) interrupts only debug builds; release builds just log.
					Debug.Assert(false, exc.Message);
				}
			}
			_logger.Debug("CryptographyHandler.commChannel_ReceivedData end");
		}
		#endregion

		#region IClientCommChannel

		/// <summary>
		///		Shuts the channel down and disposes this handler on success.
		/// </summary>
		/// <returns></returns>
		public override bool ShutdownChannel()
		{
			// Disposes only when the base class reports a successful shutdown.
			bool retVal = base.ShutdownChannel();
			if(retVal)
			{
				Dispose();
			}
			return retVal;
			
		}

	


		#endregion

		
		#region IDisposable Members

		/// <summary>
		/// Cleans up all resources.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		public override void Dispose( )
		{
			// Synchronized locks on this instance. _disposed makes repeated calls, including the
			// one from the finalizer, do nothing.
			if(!_disposed)
			{
				_disposed = true;

				if(_usedCommChannel != null)
				{
					_usedCommChannel.ReceivedData -= new ReceivedDataEventHandler(commChannel_ReceivedData);
					
					//if the underlying commChannel is of the type TCP deregister the connectorError/shutdown events of the channel
					try
					{
						// Matches the exact runtime type name. Other IClientCommChannel types keep
						// these handlers and are not disposed here.
						if(_usedCommChannel.GetType().ToString() == "GALVONIA.Net.Sockets.TCPClient" )
						{
							((IClientCommChannel)_usedCommChannel).ConnectionError -= new ConnectionErrorEventHandler(CryptographyHandler_ConnectionError);
							((IClientCommChannel)_usedCommChannel).ShutDown -= new ShutDownEventHandler(CryptographyHandler_ShutDown);
							((IClientCommChannel)_usedCommChannel).ShuttingDown -= new ShuttingDownEventHandler(CryptographyHandler_ShuttingDown);
							((IClientCommChannel)_usedCommChannel).Dispose();
						}
					}
					catch(Exception)
					{}

					// Once this is null, SendDataPlain sends nothing.
					_usedCommChannel = null;
				}
			}
		}
		
		/// <summary>
		/// Destructor, calls Dispose() implicit.
		/// </summary>
		~CryptographyHandler( )
		{
			Dispose( );
		}

		#endregion

		private void CryptographyHandler_ConnectionError(object sender, ConnectionErrorEventArgs e)
		{
			Debug.WriteLine("CryptographyHandler_ConnectionError");
			// Re-raised with the underlying channel as sender.
			RiseConnectionErrorEvent( sender, e );
		}

		private void CryptographyHandler_ShutDown(object sender, ShutDownEventArgs e)
		{
			Debug.WriteLine("CryptographyHandler_ShutDown");
			RiseShutDownEvent( sender, e );
		}

		private void CryptographyHandler_ShuttingDown(object sender, ShuttingDownEventArgs e)
		{
			Debug.WriteLine("CryptographyHandler_ShuttingDown");
			// Back to NOT_STARTED, so SendData queues again and incoming bytes are parsed as
			// handshake.
			_connectionState = ConnectState.NOT_STARTED;
			RiseShuttingDownEvent( sender, e );
		}

	}
}
