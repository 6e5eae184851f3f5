/*
 * Exposes a list of Bluetooth services and a request whose completion callback carries no data.
 */
using System.Collections.Generic;

namespace GALVONIA.WelraNor.Hermes.Bluetooth
{
    /// <summary>
    /// Available BT commands
    /// </summary>
    internal interface IBluetooth
    {
        IList<IBTService> BTServices { get; }
        void GetBTServices(BluetoothServiceListReceived callback);
    }
}
