using System.Net.Sockets;

namespace GALVONIA.Net.Sockets
{
    /// <summary>
    /// ShutDownEventArgs that allows the shutdown to be cancelled.
    /// </summary>
    internal class ShuttingDownEventArgs : ShutDownEventArgs
    {
        /// <summary>
        /// Ctor ShuttingDownEventArgs.
        /// </summary>
        public ShuttingDownEventArgs(IRemoteInfo remoteInfo) : base(remoteInfo)
        {
        }//end ctor ShuttingDownEventArgs
        /// <summary>
        /// Ctor ShuttingDownEventArgs without remote info.
        /// </summary>
        public ShuttingDownEventArgs()
        {
        }
        /// <summary>
        /// Gets or sets the value of Cancel
        /// </summary>
        public bool Cancel 
        {
            get
            {
                return _cancle;
            }
            set
            {
                _cancle = value;
            }
        }
        #region FIELDS
        /// <summary>
        /// This starts false, so a shutdown goes ahead unless a handler sets Cancel to true.
        /// </summary>
        private bool _cancle = false;

        #endregion
    }//end of class ShuttingDownEventArgs
}
