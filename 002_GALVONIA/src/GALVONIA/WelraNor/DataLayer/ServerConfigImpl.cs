/*
 * Holds the settings a CommServer is started with, as plain read-write properties with defaults.
 * The listen port defaults to 65006, remote connections start disabled, the address restriction
 * list starts null and remote configuration changes start allowed. Because
 * AllowRemoteConfigChanges starts true, a GALVONIACommServer that uses this object as its
 * configuration processes SET_CONFIG packages, including NLog reconfiguration, unless a caller
 * sets it to false.
 */
using GALVONIA.Net.Sockets;

namespace GALVONIA.WelraNor.DataLayer
{
    class ServerConfigImpl : IServerConfig
    {
        // private variables
        private int _listenPort = 65006;
        private bool _remoteConnectionEnabled = false;
        private System.Net.IPAddress[] _restrictedToIpAddresses = null;
        private bool _allowRemoteConfigChanges = true;

        public ServerConfigImpl()
        {
        }

        #region IServerConfig Members

        public int ListenPort
        {
            get
            {
                return _listenPort;
            }
            set
            {
                _listenPort = value;
            }
        }

        public bool RemoteConnectionEnabled
        {
            get
            {
                return _remoteConnectionEnabled;
            }
            set
            {
                _remoteConnectionEnabled = value;
            }
        }

        public System.Net.IPAddress[] RestrictedToIpAddresses
        {
            get
            {
                return _restrictedToIpAddresses;
            }
            set
            {
                _restrictedToIpAddresses = value;
            }
        }
        
		public bool AllowRemoteConfigChanges
        {
            get
            {
                return _allowRemoteConfigChanges;
            }
            set
            {
                _allowRemoteConfigChanges = value;
            }
        }

        #endregion
    }
}
