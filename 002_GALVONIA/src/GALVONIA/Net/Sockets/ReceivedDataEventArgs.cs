/*
 * Carries bytes received from a remote endpoint together with that endpoint's info for event
 * handlers; ToString shows the payload as ASCII hex.
 */
using System;
using GALVONIA.Net.Sockets;

namespace GALVONIA.Net.Sockets
{
	// Zusammenfassung für ReceivedDataEventArgs.
	internal class ReceivedDataEventArgs
	{
		private IIPRemoteInfo _remoteInfo = null;

		private byte[] _data = null;
        private GALVONIA.Net.Sockets.ICommChannel _ICommChannel;

        internal ReceivedDataEventArgs(byte[] data)
        {
        }

        internal ReceivedDataEventArgs(IIPRemoteInfo remoteInfo, byte[] data)
		{
			_remoteInfo = remoteInfo;
			// Stores the caller's array reference without copying, so later changes to that array
			// show through Data.
			_data = data;
		}

		~ReceivedDataEventArgs()
		{
		}
		public byte[] Data
		{
			get{ return _data; }
			set{ _data = value; }
		}

		public IIPRemoteInfo RemoteInfo {
			get{ return (IIPRemoteInfo)_remoteInfo; }
		}

		public override string ToString()
		{
            return GALVONIA.Text.Convert.ToAsciiHex(_data);
		}
	}
}
