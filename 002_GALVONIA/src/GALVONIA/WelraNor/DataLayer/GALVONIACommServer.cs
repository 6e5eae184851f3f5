/*
 * Implements the server side of the same XML package protocol on top of a wrapped CommServer.
 * ProcessReceivedData parses an incoming stream, and ParseReceivedXMLTele dispatches it by
 * packageType to connect handling, remote NLog configuration or telegram decoding. A connect
 * request surfaces as the ConnectRequest event, and a subscriber answers with SendConnectResponse,
 * either to one client or with no target. Outgoing telegrams are wrapped as TELEGRAM_RECEIVED
 * packages and encoded as ASCII. The send, receive and parse methods log exceptions as fatal
 * instead of throwing them or raising error events.
 */
using System;
using System.Runtime.CompilerServices;
using System.Xml;
using System.IO;
using System.Text;

using GALVONIA.Net.Sockets;
using GALVONIA.WelraNor.ProtocolLayer;
using GALVONIA.WelraNor.Utils;
using GALVONIA.WelraNor.DataLayer;

using NLog;

namespace GALVONIA.WelraNor.DataLayer
{
    class GALVONIACommServer : ICommServerIP
	{
		static Logger _logger = LogManager.GetLogger("GALVONIA.WelraNor.DataLayer.GALVONIACOMMServerComm");
        private CommServer _commServer = null;

		private int _connectionCount = 0;
		
        /// <summary>
        /// Hands this instance to the single CommServer it wraps; every send, start and dispose
        /// call below goes through that object.
        /// </summary>
        public GALVONIACommServer()
        {
            if (_commServer == null)
                _commServer = new CommServer(this);
        }

        /// <summary>
        /// The explicit null cast selects the four-argument overload, which then sends without a
        /// target.
        /// </summary>
        public virtual void SendConnectResponse(String status, String rs232Port, String baudRate)
        {
            _logger.Debug("GALVONIACOMMServerComm.SendConnectResponse2 start, status={0}, rs232Port={1}, baudRate={2}", status, rs232Port, baudRate); 
			
			SendConnectResponse(status, rs232Port, baudRate, (IRemoteInfo)null);
			
            _logger.Debug("GALVONIACOMMServerComm.SendConnectResponse2 end"); 
        }
		
		/// <summary>
		/// Status, port and baud rate are set as InnerText, so XmlDocument escapes them. The
		/// package is encoded as ASCII, so any character outside ASCII is sent as '?'. For example,
		/// status "accepted" produces &lt;status&gt;accepted&lt;/status&gt;, the text the client
		/// checks before raising Connected.
		/// </summary>
		public virtual void SendConnectResponse(String status, String rs232Port, String baudRate, IRemoteInfo remoteTarget)
		{
            try
            {
                _logger.Debug("GALVONIACOMMServerComm.SendConnectResponse start, status={0}, rs232Port={1}, baudRate={2}", status, rs232Port, baudRate); 
						
				// build connect response
				String connResStr = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>\n<GALVONIA_COMM_Server_Package version=\"1.0\"\n>\t<packageType typeID=\"81\">CONNECT_RESPONSE</packageType>\n\t<packageData>\n\t\t<status></status>\n\t\t<rs232Port></rs232Port>\n\t\t<baudRate></baudRate>\n\t</packageData>\n</GALVONIA_COMM_Server_Package>\n";
				
				// insert status, rs232Port and baudRate into connect response
				XmlDocument doc = new XmlDocument();
				doc.LoadXml(connResStr);
							
				XmlNodeList list = doc.GetElementsByTagName("status");
				list[0].InnerText = status;

				list = doc.GetElementsByTagName("rs232Port");
				list[0].InnerText = rs232Port;
							
				list = doc.GetElementsByTagName("baudRate");
				list[0].InnerText = baudRate;
	
				// With a null target the untargeted SendData is used; otherwise only remoteTarget
				// receives the package, for example the Requester taken from
				// ConnectRequestEventArgs.
				if (remoteTarget == null)
                    _commServer.SendData(Encoding.ASCII.GetBytes(doc.InnerXml));
				else
                    _commServer.SendData(remoteTarget, Encoding.ASCII.GetBytes(doc.InnerXml));
							
                _logger.Debug("GALVONIACOMMServerComm.SendConnectResponse end"); 
            }
            catch (System.Exception ex)
            {
                _logger.Fatal("GALVONIACOMMServerComm.SendConnectResponse {0}", ex); 
            }
		}
		
		protected void ProcessSetConfig(IRemoteInfo sender, XmlDocument setConfig)
		{
			try
            {
                // Changes apply only when the server configuration allows them, which
                // ServerConfigImpl does by default. Otherwise the package is ignored with no log
                // entry.
                if (_commServer.ServerConf.AllowRemoteConfigChanges)
                {
                    _logger.Debug("GALVONIACOMMServerComm.ProcessSetConfig start", setConfig);
					
					XmlNodeList configs = setConfig.GetElementsByTagName("config");
					
					// loop over all config sections
					foreach (XmlNode conf in configs)
					{
						// A section without a type attribute, or with a type other than "nlog", is
						// skipped.
						XmlAttribute confAttr = conf.Attributes["type"];
						
						if (confAttr != null)
						{
							switch (confAttr.Value)
							{
								case "nlog":	// set nlog configuration
									try
									{
										// The section's inner XML is written raw to
										// ocx_log_config.xml in the current directory, loaded as
										// the new NLog configuration and pushed to the existing
										// loggers. Several nlog sections are applied in order, so
										// the last one wins. A failure in one section is logged
										// and the loop continues.
										XmlTextWriter textWriter = new XmlTextWriter("ocx_log_config.xml", Encoding.UTF8);
										textWriter.WriteStartDocument();
										textWriter.WriteRaw(conf.InnerXml);
										textWriter.Close();
								
										NLog.Config.XmlLoggingConfiguration logConf = new NLog.Config.XmlLoggingConfiguration("ocx_log_config.xml");
										LogManager.Configuration = logConf;
										LogManager.ReconfigExistingLoggers();
									}
									catch (Exception exLog)
									{
										_logger.Fatal(exLog.ToString());
									}
									
									break;
							}
						}
					}
					
                    _logger.Debug("GALVONIACommServer.ProcessSetConfig end"); 
                }
            }
            catch (Exception ex)
            {
                _logger.Fatal("GALVONIACommServer.ProcessConnectRequest {0}", ex); 
            }
		}
		
		protected void ProcessConnectRequest(IRemoteInfo sender, XmlDocument conenctRequest)
		{
            try
            {
                _logger.Debug("GALVONIACOMMServerComm.ProcessConnectRequest start", conenctRequest); 

				// read rs232Port and baudRate
				XmlNodeList list = conenctRequest.GetElementsByTagName("rs232Port");
				String rs232Port = list[0].InnerText;
					
				list = conenctRequest.GetElementsByTagName("baudRate");
				String baudRate = list[0].InnerText;
					
				// raise fct change on membership to com layer
				if (ConnectRequest != null)
					ConnectRequest(this, new ConnectRequestEventArgs(rs232Port, baudRate, sender));
							
                _logger.Debug("GALVONIACommServer.ProcessConnectRequest end"); 
            }
            catch (Exception ex)
            {
                _logger.Fatal("GALVONIACommServer.ProcessConnectRequest {0}", ex); 
            }
		}
		
		public virtual void ProcessReceivedData(IRemoteInfo sender, MemoryStream data)
		{
            try
            {
				_logger.Debug("GALVONIACommServer.ProcessReceivedData start");

				// create xml document from received memory string
				XmlDocument doc = new XmlDocument();
				doc.XmlResolver = null;

                // A parse failure is logged but not rethrown. The still-empty document then goes
                // to ParseReceivedXMLTele, which finds no packageType and returns.
                try
                {
                    doc.Load(data);
                }
                catch (XmlException xmlEx)
                {
					if (xmlEx.InnerException != null)
                        _logger.Fatal("GALVONIACommServer.ProcessReceivedData: Not able to parse tele: msg=" + xmlEx.Message + "; inner=" + xmlEx.InnerException.ToString()); 
					else
                        _logger.Fatal("GALVONIACommServer.ProcessReceivedData: Not able to parse tele: " + xmlEx.ToString()); 
                }
				
				ParseReceivedXMLTele(sender, doc);
				
				_logger.Debug("GALVONIACommServer.ProcessReceivedData end"); 
			}
			catch (Exception ex)
			{
				if (ex.InnerException != null)
                    _logger.Fatal("GALVONIACommServer.ProcessReceivedData: msg=" + ex.Message + "; inner=" + ex.InnerException.ToString()); 
				else
                    _logger.Fatal("GALVONIACommServer.ProcessReceivedData: msg=" + ex.Message); 
			}
		}

		internal virtual void ConnectedToRemoteClient(ClientInfo clInfo)
		{
			// add a global counter for all there connections
			_connectionCount++;

			_commServer.ConnectedToRemoteClient(clInfo);
		}
		
		/// <summary>
		/// AllClientsDisconnected fires once the remaining count is below 1: with 0 left it fires,
		/// with 2 left nothing happens.
		/// </summary>
		public virtual void DisconnectedFromRemoteClient(ClientInfo clInfo, int remainingConnectedClients)
		{
			if (AllClientsDisconnected != null)
				if (remainingConnectedClients < 1)
					AllClientsDisconnected(this, new EventArgs());
		}

		public event ConnectRequestEventHandler ConnectRequest;

		public event EventHandler<ReceivedTelegramEventArgs> ReceivedTelegram;

		public event AllClientsDisconnectedEventHandler AllClientsDisconnected;

		public event ShutDownEventHandler ShutDown;
		
		/// <summary>
		/// Synchronized locks on this instance, so packages from several clients are parsed, and
		/// their events raised, one at a time.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		protected void ParseReceivedXMLTele(IRemoteInfo sender, XmlDocument xmlDoc)
		{
			try
			{
                _logger.Debug("GALVONIACOMMServerComm.ParseReceivedXMLTele start data=" + xmlDoc.InnerXml);

				// process received string
				// 1st get package type
				XmlNodeList list = xmlDoc.GetElementsByTagName("packageType");

				if (list.Count > 0)
				{
					// Package types that have no case here are ignored without logging.
					switch (list[0].InnerText)
					{
						case "CONNECT_REQUEST":
							ProcessConnectRequest(sender, xmlDoc);
						
							break;
						
						case "SET_CONFIG":
							ProcessSetConfig(sender, xmlDoc);
						
							break;
	
						// Only the first telegram element with teleType exactly "0" is decoded,
						// and only when ReceivedTelegram has subscribers. The event is raised
						// directly, so a handler's exception ends up in this method's catch.
						case "SEND_TELEGRAM":
							list = xmlDoc.GetElementsByTagName("telegram");
						
							// check if node type is type 0
							if (list.Count > 0)
							{
								if (list[0].Attributes["teleType"] != null)
								{
									// decode type 0 telegram from xml
									if (list[0].Attributes["teleType"].InnerText == "0")
									{
										if (ReceivedTelegram != null)
										{
											if (list[0] is XmlElement)
											{
												ITelegram tele = ProtocolFactory.CreateTelegramType0();
												tele.InitFromXmlNode((XmlElement) list[0]);
								
												// fire event ReceivedTelegram
												ReceivedTelegramEventArgs reArg = new ReceivedTelegramEventArgs(tele);
												ReceivedTelegram(this, reArg);
											}
										}
									}
								}
							}
							
							break;
					}
				}

                _logger.Debug("GALVONIACOMMServerComm.ParseReceivedXMLTele end"); 
            }
            catch (System.Exception ex)
            {
                _logger.Fatal("GALVONIACOMMServerComm.ParseReceivedXMLTele {0}", ex); 
            }
		}
		
		public virtual void Send(ITelegram tele)
		{
			try
			{
				_logger.Debug("GALVONIACommServer.SendTeleToRemoteClients start");
		
				// The client's receive switch handles TELEGRAM_RECEIVED the same way as
				// SEND_TELEGRAM.
				String teleStr = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>\r\n<GALVONIA_COMM_Server_Package version=\"1.0\"\r\n>\t<packageType typeID=\"82\">TELEGRAM_RECEIVED</packageType>\r\n\t<packageData>\r\n\t</packageData>\r\n</GALVONIA_COMM_Server_Package>\r\n";

				// read tele from input
				XmlDocument doc = new XmlDocument();
				doc.LoadXml(teleStr);
							
				XmlNodeList list = doc.GetElementsByTagName("packageData");
						
				XmlElement xmlTele = tele.ToXmlNode(true);

				// get tele node and add it to package data node
				list[0].AppendChild(doc.ImportNode(xmlTele, true));
				
				_commServer.SendData(Encoding.ASCII.GetBytes(doc.InnerXml)); // send new tele to all other connected clients
			}
			catch (System.Exception ex)
			{
                _logger.Fatal("GALVONIACommServer.SendTeleToRemoteClients {0}", ex); 
			}
		}
		
		public virtual void StartCommServer(IServerConfig serverConf)
		{
			_commServer.StartCommServer(serverConf);
		}

        public void Dispose()
        {
			_commServer.Dispose();
			
   			System.GC.SuppressFinalize(this);  
        }
    }
}
