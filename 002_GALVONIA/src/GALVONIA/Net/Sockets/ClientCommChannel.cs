#region Using directives

using System;
using System.Runtime.CompilerServices;
using System.Diagnostics;

#endregion

namespace GALVONIA.Net.Sockets
{
	/// <summary>
	/// Base class for ClientCommChannel implementations
	/// </summary>
	/// <remarks>
	/// Serial/SerialCE TemplateBase class for Initializing/Using asynchronous Serial Communication,
	/// offers additional Connection Magament via OnShuttingDown EventHandler.
	/// </remarks>
	[CLSCompliant(false)]
	internal abstract class ClientCommChannel : IClientCommChannel
	{
		protected IRemoteInfo _remoteInfo = null;

		/// <summary>
		/// Default constructor
		/// </summary>
		public ClientCommChannel() {;}


		#region IClientCommChannel Members

		public virtual IRemoteInfo ActiveConnection
		{
			get
			{
				return _remoteInfo;
			}
		}


		/// <summary>
		/// Default implementation of IServerCommChannel.ShutdownChannel
		/// </summary>
		/// <returns>
		/// true if shudown was succsessfully
		/// false if cancelled by either ShuttingDownEventHandler
		/// </returns>
		/// <see>IServerCommChannel.ShutdownChannel</see>
		[MethodImplAttribute(MethodImplOptions.Synchronized)]
		public virtual bool ShutdownChannel()
		{
			try
			{ 
				// Shutdown happens at most once; later calls return true without raising any
				// event.
				if ( !_hasShutDown ) {
					ShuttingDownEventArgs e = new ShuttingDownEventArgs(this._remoteInfo);
					// Handlers can set e.Cancel; a cancelled call leaves _hasShutDown false so a
					// later call can retry.
					RiseShuttingDownEvent(this, e);
					if ( !e.Cancel ) {
						// ShutDown is raised only after no ShuttingDown handler cancelled, and
						// before the channel is marked as shut down.
						RiseShutDownEvent(this, new ShutDownEventArgs(_remoteInfo));
						_hasShutDown = true;
					}
					
					return !e.Cancel;
				} else
					return true;
			}
			catch ( Exception e ) {
				// Any exception counts as a completed shutdown and returns true, even if
				// _hasShutDown was not set.
				System.Diagnostics.Debug.WriteLine(e.Message );
				return true;
			}
		}

		protected bool _hasShutDown = false;


		/// <summary>
		/// Sends the specified data.
		/// </summary>
		/// <param name="data">
		/// byte[] data to send.
		/// </param>
		public abstract void SendData(byte[] data);

		/// <summary>
		/// Event fired when communication errors occur
		/// </summary>
		public event ConnectionErrorEventHandler ConnectionError;

		/// <summary>
		/// Event fired when connection is to be closed
		/// </summary>
		public event ShuttingDownEventHandler ShuttingDown;

		/// <summary>
		/// Event fired when connection is closed
		/// </summary>
		public event ShutDownEventHandler ShutDown;

		/// <summary>
		/// Event fired when data is received
		/// </summary>
		public event ReceivedDataEventHandler ReceivedData;
		#endregion

		#region IDisposable Members

		public abstract void Dispose();

		#endregion

		#region Eventhandling
		/// <summary>
		/// Raises the ConnectionError event
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		/// <remarks>
		/// Template method, allowing for inherited overridings.
		/// </remarks>
		protected virtual void RiseConnectionErrorEvent ( object sender, ConnectionErrorEventArgs e )
		{
			// Handler exceptions are caught and shown through Trace.Assert, so they never reach
			// the code raising the event.
			try {
				if ( ConnectionError != null ) {

					ConnectionError( sender, e );
				}
			}
			catch ( Exception ex ) {
				Trace.Assert(false,
					"ClientCommChannel.RiseConnectionErrorEvent: An unhandled exception occured in the ConnectionError eventhandler.",
					"\r\nType:\t\t\t\t" + ex +
					"\r\nMessage:\t\t\t" + ex.Message +
					"\r\nInnerException:\t" + ex.InnerException +
					"\r\nInnerMessage:\t\t" + (ex.InnerException != null ? ex.InnerException.Message : null)
					);
			}
		}

		/// <summary>
		/// Raises the ShuttingDown event
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		/// <remarks>
		/// Template method, allowing for inherited overridings.
		/// </remarks>
		protected virtual void RiseShuttingDownEvent ( object sender, ShuttingDownEventArgs e )
		{
			try {
				if ( ShuttingDown != null ) {

					// Every handler gets the same args object, so any one of them can set Cancel
					// for the whole chain.
					ShuttingDown( sender, e );
				}
			}
			catch ( Exception ex ) {
				Trace.Assert(false,
					"ClientCommChannel.RiseShuttingDownEvent: An unhandled exception occured in the ShuttingDown eventhandler.",
					"\r\nType:\t\t\t\t" + ex +
					"\r\nMessage:\t\t\t" + ex.Message +
					"\r\nInnerException:\t" + ex.InnerException +
					"\r\nInnerMessage:\t\t" + (ex.InnerException != null ? ex.InnerException.Message : null)
					);
			}
		}

		/// <summary>
		/// Raises the ShutDown event
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		/// <remarks>
		/// Template method, allowing for inherited overridings.
		/// </remarks>
		protected virtual void RiseShutDownEvent( object sender, ShutDownEventArgs e )
		{
			try {
				if ( ShutDown != null ) {

					ShutDown( sender, e );
				}
			}
			catch ( Exception ex ) {
				Trace.Assert(false,
					"ClientCommChannel.RiseShutDownEvent: An unhandled exception occured in the ShutDown eventhandler.",
					"\r\nType:\t\t\t\t" + ex +
					"\r\nMessage:\t\t\t" + ex.Message +
					"\r\nInnerException:\t" + ex.InnerException +
					"\r\nInnerMessage:\t\t" + (ex.InnerException != null ? ex.InnerException.Message : null)
					);
			}
		}

		/// <summary>
		/// Raises the ReceivedData event
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		/// <remarks>
		/// Template method, allowing for inherited overridings.
		/// </remarks>
		protected virtual void RiseReceivedDataEvent ( object sender, ReceivedDataEventArgs e )
		{
			try {
				int min = System.Environment.TickCount;

				//wait for up to 200 ms for an event handler to be registered
				for (int n = 0; n<20 ; n++)
				{
					if (ReceivedData == null)
					{
						System.Threading.Thread.Sleep(10);
					} else 
					{
						break;	// leave loop upon event registration
					}
				}
				min = System.Environment.TickCount - min;
				
				

				// Without a subscriber after the wait, the data is discarded and nothing is
				// reported.
				if ( ReceivedData != null ) {
					ReceivedData( sender, e );
				}
			}
			catch ( Exception ex ) {
				Trace.Assert(false,
					"ClientCommChannel.RiseReceivedDataEvent: An unhandled exception occured in the ReceivedData eventhandler.",
					"\r\nType:\t\t\t\t" + ex +
					"\r\nMessage:\t\t\t" + ex.Message +
					"\r\nInnerException:\t" + ex.InnerException +
					"\r\nInnerMessage:\t\t" + (ex.InnerException != null ? ex.InnerException.Message : null)
					);
			}
		}
		#endregion
        
	}

}
