/*
 * Groups a client's communication channel, its remote info and an incoming socket buffer created
 * as a ByteCollection of 4096; all three fields are public and writable.
 */
namespace GALVONIA.WelraNor.DataLayer
{
    class ClientInfo
    {
        public GALVONIA.Net.Sockets.IClientCommChannel _clientCommChannel;
		public GALVONIA.Collections.ByteCollection _sockInBuff = new GALVONIA.Collections.ByteCollection(4096);
		public GALVONIA.Net.Sockets.IRemoteInfo _remoteInfo = null;

		public ClientInfo(
			GALVONIA.Net.Sockets.IClientCommChannel commChannel, 
			GALVONIA.Net.Sockets.IRemoteInfo remoteInfo)
		{
			_clientCommChannel = commChannel;
			_remoteInfo = remoteInfo;

		}

    }

}
