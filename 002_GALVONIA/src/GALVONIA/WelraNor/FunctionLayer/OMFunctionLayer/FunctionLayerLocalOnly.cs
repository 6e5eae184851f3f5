/*
 * Function layer over links made elsewhere: an optional OM link, whose Connected and ErrorProvider
 * events are forwarded with this object as sender, and a Hermes link. Start starts each link that
 * implements IStartable, the Hermes link first, and Dispose disposes both.
 */
using System;
using System.Net.Sockets;
using GALVONIA.WelraNor.DataLayer;
using GALVONIA.WelraNor.Utils;
using GALVONIA.WelraNor.Utils.Hermes;

namespace GALVONIA.WelraNor.FunctionLayer.OMFunctionLayer
{
	internal class FunctionLayerLocalOnly : IFunctionLayer
	{
		private Utils.IOMComm _omProt;

		private IHermesComm _hermesComm;

		internal FunctionLayerLocalOnly(IOMComm omNetworkConnection, IHermesComm hermesComm)
		{
			_omProt = omNetworkConnection;
			// The OM link is null in the Ethernet-only setup, so no handlers are attached then.
			if (_omProt != null)
			{
				_omProt.Connected += new EventHandler(_omProt_Connected);
				_omProt.ErrorProvider += new EventHandler<ErrorProviderEventArgs>(_omProt_ErrorProvider);
			}
			
			_hermesComm = hermesComm;
		}

		public Utils.IOMComm Comm
		{
			get
			{
				return _omProt;
			}
		}

		public IHermesComm HermesComm
		{
			get
			{
				return _hermesComm;
			}
		}

#region EventHandling
		private void _omProt_ErrorProvider(object sender, ErrorProviderEventArgs e)
		{
			if (ErrorProvider != null)
				ErrorProvider(this, e);
		}

		
		private void _omProt_Connected(object sender, EventArgs e)
		{
			if (Connected != null)
				Connected(this, e);
		}
#endregion

#region IFunctionLayer Members

		public event EventHandler Connected;

		
		public event EventHandler<ErrorProviderEventArgs> ErrorProvider;

		
		public void Start()
		{
			// Links that do not implement IStartable are not started here.
			IStartable startable = _hermesComm as IStartable;
			if (startable != null)
				startable.Start();

			startable = _omProt as IStartable;
			if (startable != null)
				startable.Start();
		}
		
		#endregion

		#region IDisposable Members

		public void Dispose()
		{
			if (Comm != null)
			{
				if (Comm is IDisposable)
					((IDisposable)Comm).Dispose();
			}
			if (_hermesComm != null)
			{
				_hermesComm.Dispose();
			}
		}
#endregion
	}
}
