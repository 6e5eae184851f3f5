/*
 * Function layer on the data layer: the constructor creates a server from a default config and a
 * client on top of it, subscribes to the client's events and connects to the OM network at once on
 * the given serial port and baud rate. Connected and ErrorProvider from the client are re-raised
 * with this object as sender. Start does nothing, HermesComm is always null, and Dispose releases
 * client then server.
 */
using GALVONIA.WelraNor.DataLayer;
using GALVONIA.WelraNor.Utils;
using GALVONIA.WelraNor.Utils.Hermes;

namespace GALVONIA.WelraNor.FunctionLayer.OMFunctionLayer
{
	internal class FunctionLayerImpl : IFunctionLayer
	{
		private IDataClient _omClient = null;

		private IDataServer _omServer = null;

		private string _usedComm = "COM1:";

		private GALVONIA_BaudRate _usedBaudRate = GALVONIA_BaudRate.Bd_57600;

		internal FunctionLayerImpl(string rs232Port, GALVONIA_BaudRate baudRate)
		{
			_usedComm = rs232Port;
			_usedBaudRate = baudRate;
			IServerConfig config = DataFactory.CreateServerConfig();
			
			_omServer = DataFactory.CreateDataServer(config);
			
			// The server is cast to IOMComm, so the factory must return a server implementing it
			// or this throws InvalidCastException.
			_omClient = DataFactory.CreateDataClient((IOMComm)_omServer);
			_omClient.Connected += new System.EventHandler(_omClient_Connected);
			_omClient.ErrorProvider += new System.EventHandler<ErrorProviderEventArgs>(_omClient_ErrorProvider);
			_omClient.ConnectOMNetwork(_usedComm, _usedBaudRate);
		}

		public IOMComm Comm
		{
			get
			{
				return _omClient;
			}
		}

		public IHermesComm HermesComm
		{
			get
			{
				return null;
			}
		}
#region EventHandling
		private void _omClient_Connected(object sender, System.EventArgs e)
		{
			if (Connected != null)
				Connected(this, e);
		}

		private void _omClient_ErrorProvider(object sender, ErrorProviderEventArgs e)
		{
			if (ErrorProvider != null)
				ErrorProvider(this, e);
		}
#endregion

#region IFunctionLayer Members

		public void Start()
		{
			// Do nothing here
			;
		}
		
		
		public event System.EventHandler Connected;
		
		
		public event System.EventHandler<ErrorProviderEventArgs> ErrorProvider;

#endregion

#region IDisposable Members

		public void Dispose()
		{
			_omClient.Dispose();
			_omServer.Dispose();
		}

#endregion
	}
}
