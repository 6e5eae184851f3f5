/*
 * Implements the client side of an XML package protocol over a CommClient channel. Connect
 * requests and telegrams are built as UTF-8 XML packages and pushed through base.SendData.
 * Incoming packages are parsed in CommChannel_ReceivedData and turned into Connected or
 * ReceivedTelegram events. ConnectOMNetwork stores the port and baud rate that the connect request
 * carries, and the server's answer arrives later as a CONNECT_RESPONSE package. Failures in
 * sending, receiving and raising events are caught where they happen, logged and reported through
 * the ErrorProvider event rather than thrown to the caller.
 */
using System;
using System.Xml;
using System.Text;

using GALVONIA.Net.Sockets;
using GALVONIA.WelraNor.Utils;
using GALVONIA.WelraNor.ProtocolLayer;

using NLog;

namespace GALVONIA.WelraNor.DataLayer
{
    class GALVONIACommClient : CommClient, IDataClient
	{
		static Logger _logger = LogManager.GetLogger("GALVONIA.WelraNor.DataLayer.GALVONIACommClient");
		
		/// <summary>
		/// The enum names double as packageType text: string.Format and ToString write
		/// DataPackageType.SEND_TELEGRAM as "SEND_TELEGRAM". Only CONNECT_REQUEST and SEND_TELEGRAM
		/// are sent from this class.
		/// </summary>
		private enum DataPackageType { CONNECT_REQUEST, CONNECT_RESPONSE, SEND_TELEGRAM, TELEGRAM_RECEIVED, SET_CONFIG};
		/// <summary>
		/// Send parses this skeleton into a new document on each call, so the string itself is
		/// never modified and every package starts with empty packageType and packageData elements.
		/// </summary>
		private string _strResponsePackage = "<?xml version=\"1.0\" encoding=\"utf-8\" ?><GALVONIA_COMM_Server_Package version=\"1.0\"><packageType></packageType><packageData></packageData></GALVONIA_COMM_Server_Package>";

		// RS232Port property
		private string _strRs232Port;

		protected string RS232Port
		{
			get { return _strRs232Port; }
			set { _strRs232Port = value; }
		}

		// BaudRate property
		private GALVONIA_BaudRate _baudRate;

		protected GALVONIA_BaudRate BaudRate
		{
			get { return _baudRate; }
			set { _baudRate = value; }
		}
		
		public GALVONIACommClient(IClientConfig config) : base(config)
		{
		}

        /// <summary>
        /// The values stay stored in the properties, where Connect reads them back. Success is
        /// signalled only later, by the Connected event, when the server answers with status
        /// "accepted".
        /// </summary>
        public void ConnectOMNetwork(string RS232Port, GALVONIA_BaudRate baudRate)
        {
			this.RS232Port = RS232Port;
            this.BaudRate = baudRate;
			
			Connect();
        }

		private string ResponsePackage
		{
			get { return _strResponsePackage; }
		}
        		
        private void Connect()
        {
            try
            {
                _logger.Debug("Send start");

                // The placeholders take {0} the package type, {1} the port and {2} BaudRate's
                // ToString text. For port "COM1" this gives <rs232Port>COM1</rs232Port>.
                // string.Format inserts the values as plain text.
                string package = "<?xml version=\"1.0\" encoding=\"utf-8\" ?><GALVONIA_COMM_Server_Package version=\"1.0\"><packageType>{0}</packageType><packageData><rs232Port>{1}</rs232Port><baudRate>{2}</baudRate></packageData></GALVONIA_COMM_Server_Package>";
                package = string.Format(package, DataPackageType.CONNECT_REQUEST, RS232Port, BaudRate);

                // The private SendData already catches and reports send errors, so those errors do
                // not reach the catch below.
                SendData(Encoding.UTF8.GetBytes(package));

                _logger.Debug("Send end");
            }
            catch (Exception ex)
            {
                string errMsg = "An error occured in Send: " + ex.ToString();
                _logger.ErrorException(errMsg, ex);
                OnErrorProvider(new ErrorProviderEventArgs(ex, errMsg));
            }
        }
		
		public void Send(ITelegram tele)
		{
			try
			{
				_logger.Debug("Send start");
				
				// read response package and set type and data
                XmlDocument doc = new XmlDocument();
                // Because the skeleton always contains packageType and packageData, list[0] is
                // never null here.
                doc.LoadXml(ResponsePackage);

                XmlNodeList list = doc.GetElementsByTagName("packageType");
                list[0].InnerText = DataPackageType.SEND_TELEGRAM.ToString();

                list = doc.GetElementsByTagName("packageData");

                // The telegram element is built outside this document, so it has to be
                // deep-imported before AppendChild; appending a node that belongs to another
                // XmlDocument throws.
                XmlElement xmlTele = tele.ToXmlNode(true); 

                // get tele node and add it to package data node
                list[0].AppendChild(doc.ImportNode(xmlTele, true));

				// InnerXml includes the XML declaration, so the bytes form a complete UTF-8 XML
				// document.
				SendData(Encoding.UTF8.GetBytes(doc.InnerXml));
                
                _logger.Debug("Send end");
			}
			catch (Exception ex)
			{
				string errMsg = "An error occured in Send: " + ex.ToString();
				_logger.ErrorException(errMsg, ex);
				OnErrorProvider(new ErrorProviderEventArgs(ex, errMsg));
			}
		}

        /// <summary>
        /// Calls made in this class go to this wrapper. It forwards to base.SendData and turns any
        /// exception into a log entry and an ErrorProvider event.
        /// </summary>
        private void SendData(byte[] data)
        {
            try
            {
                _logger.Debug("SendData start");

                base.SendData(data);

                _logger.Debug("SendData end");
            }
			catch (Exception ex)
			{
				string errMsg = "An error occured in SendData: " + ex.ToString();
				_logger.ErrorException(errMsg, ex);
				OnErrorProvider(new ErrorProviderEventArgs(ex, errMsg));
			}
        }

        protected override void CommChannel_ShuttingDown(object sender, ShuttingDownEventArgs e)
        {
            _logger.Debug("CommChannel_ShuttingDown: The CommChannels is shutting down.");
        }

        protected override void CommChannel_ShutDown(object sender, ShutDownEventArgs e)
        {
            _logger.Debug("CommChannel_ShutDown: The CommChannels has shut down.");
            base.CommChannel_ShutDown(sender, e);
        }

        protected override void CommChannel_ReceivedData(object sender, ReceivedDataEventArgs e)
        {
			try
			{
                _logger.Debug("CommChannel_ReceivedData start.");

                // An empty payload is only logged. A non-empty payload that is not well-formed XML
                // makes LoadXml throw; the catch below reports that through ErrorProvider.
                if (e.Data.Length > 0)
				{
					// create xml document from received memory string
					XmlDocument doc = new XmlDocument();
					// Clearing the resolver stops LoadXml from fetching external DTDs or entities
					// that incoming data refers to.
					doc.XmlResolver = null;
					doc.LoadXml(Encoding.UTF8.GetString(e.Data, 0, e.Data.Length));

                    // select packageType node and get packageType information
                    XmlNodeList list = doc.GetElementsByTagName("packageType");
					
					// If there is no packageType element, the package is dropped with no log entry
					// beyond start and end.
					if (list.Count > 0)
					{
						switch (list[0].InnerText)
						{
							// SEND_TELEGRAM and TELEGRAM_RECEIVED are handled identically. Only
							// the first telegram element is read, and only if its teleType
							// attribute is exactly "0" and ReceivedTelegram has subscribers. For
							// example, teleType="1" passes the null check, fails the "0"
							// comparison and is dropped silently.
							case "SEND_TELEGRAM":
								_logger.Info("CommChannel_ReceivedData SEND_TELEGRAM message received.");

								list = doc.GetElementsByTagName("telegram");
							
								// check if node type is type 0
								if (list.Count > 0)
								{
									if (list[0].Attributes["teleType"] != null)
									{
										// decode type 0 telegram from xml
										if (list[0].Attributes["teleType"].InnerText == "0")
										{
											if (list[0] is XmlElement)
											{
                                                if (ReceivedTelegram != null)
                                                {
                                                    ITelegram tele = ProtocolFactory.CreateTelegramType0();
                                                    tele.InitFromXmlNode((XmlElement)list[0]);

                                                    // fire event ReceivedTelegram
                                                    ReceivedTelegramEventArgs reArg = new ReceivedTelegramEventArgs(tele);
                                                    OnReceivedTelegram(reArg);
                                                }
                                            }
										}
									}
								}
						
								break;
							
							// GALVONIACommServer.Send wraps outgoing telegrams in this package
							// type.
							case "TELEGRAM_RECEIVED":
								_logger.Info("CommChannel_ReceivedData TELEGRAM_RECEIVED message received.");

								list = doc.GetElementsByTagName("telegram");
							
								// check if node type is type 0
								if (list.Count > 0)
								{
									if (list[0].Attributes["teleType"] != null)
									{
										// decode type 0 telegram from xml
										if (list[0].Attributes["teleType"].InnerText == "0")
										{
											if (list[0] is XmlElement)
											{
                                                if (ReceivedTelegram != null)
                                                {
                                                    ITelegram tele = ProtocolFactory.CreateTelegramType0();
                                                    tele.InitFromXmlNode((XmlElement)list[0]);

                                                    // fire event ReceivedTelegram
                                                    ReceivedTelegramEventArgs reArg = new ReceivedTelegramEventArgs(tele);
                                                    OnReceivedTelegram(reArg);
                                                }
                                            }
										}
									}
								}
						
								break;
							
							case "CONNECT_RESPONSE":
								_logger.Info("CommChannel_ReceivedData CONNECT_RESPONSE message received.");
							
								list = doc.GetElementsByTagName("status");
							
								if (list.Count > 0)
								{
									// Only the exact text "accepted" raises Connected. Any other
									// status, or a missing status element, produces neither a
									// Connected event nor an error report.
									if (list[0].InnerText == "accepted")
									{
										OnConnected(new EventArgs());
									}
								}
							
								break;

							default:
								_logger.Error("Unknown datapackage received!!! " + Encoding.UTF8.GetString(e.Data, 0, e.Data.Length));

								break;
						}
					}
				}
				else
					_logger.Error("CommChannel_ReceivedData Empty data package received!!!");
				
				_logger.Debug("CommChannel_ReceivedData end.");
			}
			catch (Exception ex)
			{
				string errMsg = "An exception occured in CommChannel_ReceivedData: " + ex.ToString();
				_logger.ErrorException(errMsg, ex);
				OnErrorProvider(new ErrorProviderEventArgs(ex, errMsg));
			}
		}

		// Synchronisierte Eventbehandlung für Connected-Event
		public event EventHandler Connected;

		// Synchronisierte Eventbehandlung für ErrorProvider-Event
		public event EventHandler<ErrorProviderEventArgs> ErrorProvider;

		// Synchronisierte Eventbehandlung für ReceivedTelegram-Event
		public event EventHandler<ReceivedTelegramEventArgs> ReceivedTelegram;

		/// <summary>
		/// Exceptions from Connected handlers are caught here and forwarded to ErrorProvider, so
		/// they do not escape into the receive path.
		/// </summary>
		protected virtual void OnConnected(EventArgs e)
		{
			try
			{
				_logger.Debug("OnConnected start");
				
				if (Connected != null)
				{
					Connected(this, e);
				}
				
				_logger.Debug("OnConnected end");
			}
			catch (Exception ex)
			{
				string errMsg = "An exception occured in OnConnected: " + ex.ToString();
				_logger.ErrorException(errMsg, ex);
				OnErrorProvider(new ErrorProviderEventArgs(ex, errMsg));
			}
		}
	
		/// <summary>
		/// Exceptions from ReceivedTelegram handlers become ErrorProvider events in the same way.
		/// </summary>
		protected virtual void OnReceivedTelegram(ReceivedTelegramEventArgs e)
		{
			try
			{
				_logger.Debug("OnReceivedTelegram start");
				
				if (ReceivedTelegram != null)
				{
					ReceivedTelegram(this, e);
				}
				
				_logger.Debug("OnReceivedTelegram end");
			}
			catch (Exception ex)
			{
				string errMsg = "An exception occured in OnReceivedTelegram: " + ex.ToString();
				_logger.ErrorException(errMsg, ex);
				OnErrorProvider(new ErrorProviderEventArgs(ex, errMsg));
			}
		}
	
		/// <summary>
		/// This is the end of the error chain. An exception from an ErrorProvider handler is logged
		/// as fatal and not re-raised, which keeps this method from calling itself again.
		/// </summary>
		protected virtual void OnErrorProvider(ErrorProviderEventArgs e)
		{
			try
			{
				_logger.Debug("OnErrorProvider start");
				
				if (ErrorProvider != null)
				{
					ErrorProvider(this, e);
				}
				
				_logger.Debug("OnErrorProvider end");		
			}
			catch (Exception ex)
			{
				string errMsg = "An exception occured in OnErrorProvider: " + ex.ToString();
				
				// log error message through logging system
				_logger.FatalException(errMsg, ex);
			}
		}
    }
}
