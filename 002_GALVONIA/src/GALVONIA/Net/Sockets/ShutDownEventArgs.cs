/*
 * Carries the reason and remote endpoint info for a connection shutdown notification; both are
 * read-only after construction.
 */
using GALVONIA.Net.Sockets;

namespace GALVONIA.Net.Sockets
{
	// Zusammenfassung für ShutDownEventArgs.
	internal class ShutDownEventArgs
	{
		public ShutDownEventArgs()
		{
		}

		public ShutDownEventArgs(string reason)
		{
		}

		/// <summary>
		/// Field initialisers run before every constructor body, so Reason reads "Unknown" wherever
		/// a constructor leaves it unassigned.
		/// </summary>
		private string _reason = "Unknown";
		private IRemoteInfo _remoteInfo = null;

		public ShutDownEventArgs(IRemoteInfo remoteInfo)
		{
			_remoteInfo =  remoteInfo;
		}

		public ShutDownEventArgs(string reason, IRemoteInfo remoteInfo)
		{
			_reason = reason;
			_remoteInfo = remoteInfo;
		}

		public IRemoteInfo RemoteInfo {
			get{ return (IRemoteInfo)_remoteInfo; }
		}

		public string Reason {
			get{ return _reason; }
		}
	}
}
