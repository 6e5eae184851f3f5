/*
 * Builds the function layer, choosing transports by two flags: Ethernet only gives a
 * CommunicationManager as the Hermes link and no OM link, radio only gives the serial tele
 * processor's OM link and Hermes channel, and every other combination, including both flags off,
 * sets up both and wraps the serial channel and network manager in a ConnectionSelector. The
 * result is always a FunctionLayerLocalOnly.
 */
using System;
using System.Net;
using GALVONIA.WelraNor.Utils;
using GALVONIA.WelraNor.Utils.Hermes;
using GALVONIA.WelraNor.ProtocolLayer;
using GALVONIA.Ethernet.Hermes;
using GALVONIA.WelraNor.FunctionLayer.OMFunctionLayer;


namespace GALVONIA.WelraNor.FunctionLayer
{
	internal class FunctionLayerFactory
	{
		public static IFunctionLayer CreateFunctionLayer(OMConfig configuration)
		{
			// Colons are stripped, so COM1: becomes COM1.
			string rs232Port = configuration.ComPort.Replace(":", "");

            CommunicationManager cm;
            IOMComm omNetworkConnection;
            IHermesComm hermesComm;
            IHermesCommChannel hermesChannel;

			if (configuration.EnableEthernet && !configuration.EnableRadio)
			{
				// WLANorEthernet only
                cm = new CommunicationManager(new IPEndPoint(configuration.LocalIpAddress, configuration.ServerPort), configuration.MachineName);
                // With no OM link, FunctionLayerLocalOnly skips its event subscription and Start
                // only starts the Hermes link.
                omNetworkConnection = null;
                hermesComm = cm;
            }
			else if (!configuration.EnableEthernet && configuration.EnableRadio)
			{
				// RS232 Only
				ProtocolFactory.CreateTeleProcessor(rs232Port, configuration.BaudRate, out omNetworkConnection, out hermesChannel);
				hermesComm = hermesChannel;
			}
			else
			{
				// RS232 and Wlan/Ethernet
				ProtocolFactory.CreateTeleProcessor(rs232Port, configuration.BaudRate, out omNetworkConnection, out hermesChannel);
                cm = new CommunicationManager(new IPEndPoint(configuration.LocalIpAddress, configuration.ServerPort), configuration.MachineName);
				ConnectionSelector selector = new ConnectionSelector(new IHermesCommChannel[] { hermesChannel, cm });
                hermesComm = selector;
			}

			FunctionLayerLocalOnly result = new FunctionLayerLocalOnly(omNetworkConnection, hermesComm);

			return result;
		}
	}
}
