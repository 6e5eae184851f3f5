using System;
using GALVONIA.WelraNor.Devices.Hermes;

namespace GALVONIA.WelraNor.Utils.Hermes
{
    /* Event argument for when a client is connected */
    internal class ClientConnectedEventArgs : EventArgs
    {
        /// <summary>
        /// Fixed at construction, so every handler sees the same serial number.
        /// </summary>
        private readonly int _serialNumber;

        /* Creates event argument for a client with a certain serial number */
        /// <param name="serialNumber">the serial number of the connected client</param>
        /// <returns>the event argument</returns>
        /// <remarks>use this extra class and not only the serial number as argument
        /// because you do not know what type of object will fire the event. maybe other
        /// classes need also to be notified about the new connected client</remarks>
        public ClientConnectedEventArgs(int serialNumber)
        {
            _serialNumber = serialNumber;
        }

        /* The serial number of the connected client */
        /// <value>the serial number of the connected client</value>
        public int SerialNumber
        {
            get
            {
                return _serialNumber;
            }
        }
    }
}
