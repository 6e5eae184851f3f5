using System.Linq;
using GALVONIA.WelraNor.Hermes.Commands;

namespace GALVONIA.WelraNor.Hermes.Bluetooth
{
    /// <summary>
    /// Base for services multiplexed over one Bluetooth link. Services are told apart by their
    /// subsystem id.
    /// </summary>
    abstract class BaseBlueToothService : IBTService
    {
        /// <summary>
        /// Called before pending commands are transmitted
        /// </summary>        
        abstract internal void PreTransmit();


        /// <summary>
        /// contained reference to the client service
        /// </summary>
        private BluetoothService _bluetoothService = null;

        /// <summary>
        /// contained sub service id
        /// </summary>
        private int _subSystemId = 0;

        
        /// <summary>
        /// flag state for dispose
        /// </summary>
        private bool thisIsUsable = true;

        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="bluetoothService"></param>
        /// <param name="subSystemId"></param>
        internal BaseBlueToothService(BluetoothService bluetoothService, int subSystemId)
        {
            this._bluetoothService = bluetoothService;
            this._subSystemId = subSystemId;
        }

        /// <summary>
        /// protected read access to the referenced client service
        /// </summary>
        protected IBluetooth BluetoothService
        {
            get
            {
                return _bluetoothService;
            }
        }


        /// <summary>
        /// protected read access to state
        /// </summary>
        protected bool ThisIsUsable
        {
            get
            {
                return thisIsUsable;
            }
        }

        /// <summary>
        /// Provide handling for telegrams received from the client
        /// </summary>
        /// <param name="commandBlock"></param>
        internal virtual void ClientTelegramReceived(ICommandBlock commandBlock)
        {
        }

        internal virtual void Reset()
        {
        }
        /// <summary>
        /// Marks the service as no longer usable.
        /// </summary>
        internal virtual void StopUsage()
        {
            // This is one-way: nothing here sets the flag back to true. Subclasses check it before
            // handling telegrams.
            thisIsUsable = false;
        }

        #region IBTService Members

        public virtual BTServiceType BTServiceType
        {
            get
            {
                // Subclasses override this. BeltPrinter also implements the interface member
                // explicitly, so calls through IBTService go there.
                return BTServiceType.UNKNOWN;
            }
        }

        public int ID
        {
            get 
            {
                // Incoming command blocks are matched against this id.
                return _subSystemId;
            }
        }

        #endregion
    }
}
