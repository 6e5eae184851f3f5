using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.Xml.Serialization;

using GALVONIA.WelraNor.Utils;
using GALVONIA.WelraNor.Devices;
using GALVONIA.WelraNor.FunctionLayer;

// - NLOG-ADD
using NLog;
// - NLOG-ADD

namespace GALVONIA.WelraNor
{
	/// <summary>
	/// Facade to the WelraNor functionality to be used by external forms.
	/// </summary>
	internal class WelraNorFacade: IDisposable
	{
		private static Logger _logger = LogManager.GetLogger("GALVONIA.WelraNor.FunctionLayer.WelraNorFacade"); 
		
		public event System.EventHandler<ErrorProviderEventArgs> ErrorProvider;

		public event System.EventHandler Connected;

		private IFunctionLayer _omanFunc = null;
		private string _rs232Port = "";
		private GALVONIA_BaudRate _baudRate = GALVONIA_BaudRate.Bd_57600;

        private IDeviceRepository _devices;
        private FunctionLayer.OMStateMachine.StateMachine _stateMachine;
        private HermesManager _devManager;

		/// <summary>
		/// Runs Close from the finalizer too, so the function layer and devices get disposed even
		/// without an explicit Dispose.
		/// </summary>
		~WelraNorFacade()
		{
			Dispose();
		}

		/// <summary>
		/// Open a functionLayer on the supplied port using default OMConfig. This is the standard
		/// way of opening using the RS232 supplied to either the USB cradle or the back loader
		/// of the Galvonia handheld.
		/// </summary>
		/// <param name="rs232Port">The address of the RS232 port to be used. For example: Com1. " +
		/// The Com port must be on the format COM?.</param>
		public void Open(string rs232Port)
		{
			OMConfig configuration = new OMConfig();
			configuration.ComPort = rs232Port;
			
			Open(configuration);
		}

		/// <summary>
		/// Open a functionLayer from a given configuration. This configuration allows controll
		/// over a lot of internal parameter not be used by a the standard components.
		/// </summary>
		/// <param name="configuration"></param>
		public void Open(OMConfig configuration)
		{
			// The factory configuration is static, so opening a second facade changes the settings
			// seen by both.
			ProtocolLayer.ProtocolFactory.Configuration = configuration;
			_rs232Port = configuration.ComPort;
			_baudRate = configuration.BaudRate;

			_logger.Debug("Creating a connection to " + _rs232Port);
			// Handlers are attached before Start so the Connected event and early errors are not
			// missed.
			this._omanFunc = FunctionLayerFactory.CreateFunctionLayer(configuration);
			this._omanFunc.Connected += new EventHandler(_omanFunc_Connected);
			this._omanFunc.ErrorProvider += new EventHandler<ErrorProviderEventArgs>(OnInternalErrorProvider);

            // The repository, state machine and Hermes manager must exist before Start, or devices
            // announced early have no listeners.
            _devices = new DeviceRepository(new DeviceFactory(), _omanFunc);
            _stateMachine = new FunctionLayer.OMStateMachine.StateMachine(_devices);
            _devManager = new HermesManager(_devices);
            _devManager.ErrorProvider += new EventHandler<ErrorProviderEventArgs>(OnInternalErrorProvider);

			// Start is last so all handlers and consumers are in place when traffic begins.
			_omanFunc.Start();
		}

		private void OnInternalErrorProvider(object sender, ErrorProviderEventArgs e)
		{
			_logger.Fatal(e.ErrorMessage);
            if (ErrorProvider != null) ErrorProvider(this, e);
		}

		private void _omanFunc_Connected(object sender, EventArgs e)
		{
			_logger.Info("Connection established");
			if (Connected != null) Connected(this, e);
		}

		/// <summary>
		/// Closes all communications.
		/// </summary>
		public void Close()
		{
            // Both fields are set to null so Close can be called again, including from Dispose and
            // the finalizer.
            if (_omanFunc != null)
            {
                _omanFunc.Dispose();
                _omanFunc = null;
            }

			// Disposed devices
            if (_devices != null)
            {
                _devices.Dispose();
                _devices = null;
            }
		}


        internal IDeviceRepository Devices
        {
            get { return _devices; }
        }


        public FunctionLayer.OMStateMachine.StateMachine ClassicStateMachine
        {
            get { return _stateMachine; }
        }

        public HermesManager Hermes
        {
            get { return _devManager; }
        }

		#region IDisposable
		public void Dispose()
		{
			this.Close();
			// After an explicit Dispose the finalizer would only repeat Close, so it is
			// suppressed.
			System.GC.SuppressFinalize(this);
		}
		#endregion
	}
}
