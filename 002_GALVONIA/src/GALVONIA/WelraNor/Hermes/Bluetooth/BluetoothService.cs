/*
 * Keeps the list of Bluetooth sub-services that a device reports, and routes incoming Bluetooth
 * command blocks to them. GetBTServices stores a callback and queues a request block holding the
 * single byte 1, addressed to ID 0. A reply block with ID 0 and first byte 2 then rebuilds the
 * service list and fires that callback once. Blocks with any other ID go to the sub-service whose
 * ID matches. Before each device transmission, every known sub-service gets its PreTransmit call,
 * and Reset drops the pending callback and resets each sub-service.
 */
using System;
using System.Collections.Generic;
using GALVONIA.WelraNor.Hermes.Commands;
using GALVONIA.Hermes.Basic;

namespace GALVONIA.WelraNor.Hermes.Bluetooth
{
    /// <summary>
    /// Service to access and control bluetooth entities
    /// </summary>
    class BluetoothService : ServiceBase, IBluetooth
    {
        #region Private member
        /// <summary>
        /// Callback for the getbluetoothserviceslist method.
        /// </summary>
        BluetoothServiceListReceived _blueToothServiceListReceivedCallback = null;

        /// <summary>
        /// List of bluetooth services avliable on the device.
        /// </summary>
        List<BaseBlueToothService> _bluetoothDevices = new List<BaseBlueToothService>();
        #endregion

        #region IBluetooth members
        /// <summary>
        /// Available Bluetooth-Services
        /// </summary>
        public IList<IBTService> BTServices
        {
            get
            {
                // Builds a new list with its capacity preset to the service count, so callers get
                // a separate list typed as the interface instead of the internal one.
                List<IBTService> ret = new List<IBTService>(_bluetoothDevices.Count);
                foreach (IBTService service in _bluetoothDevices)
                {
                    ret.Add(service);
                }
                return ret;
            }
        }
        #endregion

        /// <summary>
        /// C'Tor
        /// </summary>
        /// <param name="target"></param>
        public BluetoothService(IHermesDevice target)
            : base(target, HermesService.BLUETOOTH)
        {
            // register for block-reception
            this.ReceivedCommandBlock += new EventHandler<ReceivedCommandBlockEventArgs>(bluetooth_ReceivedCommandBlock);
            // Hooks the device's PreTransmit event so that each sub-service's PreTransmit runs
            // before the device sends.
            target.PreTransmit += new EventHandler(target_PreTransmit);
        }

        private void target_PreTransmit(object sender, EventArgs e)
        {
            foreach (BaseBlueToothService bbs in _bluetoothDevices)
            {
                bbs.PreTransmit();
            }
        }

        /// <summary>
        /// Reset's the bluetooth service.
        /// </summary>
        internal void Reset()
        {
            // Clearing the pending callback lets GetBTServices be called again, even if the
            // earlier request never got an answer.
            _blueToothServiceListReceivedCallback = null;
            foreach (BaseBlueToothService bs in _bluetoothDevices)
                bs.Reset();
        }
        #region IBluetooth members
        /// <summary>
        /// Get's a list of all available bluetooth devices.
        /// Use BTServices property.
        /// </summary>
        /// <param name="callback"></param>
        public void GetBTServices(BluetoothServiceListReceived callback)
        {
            // Only one request may be outstanding. The callback is cleared when the device list
            // arrives or when Reset runs.
            if (_blueToothServiceListReceivedCallback != null)
                throw new InvalidOperationException("GetBluetoothServiceList is called twice before response came!");
            _blueToothServiceListReceivedCallback = callback;
            // retrieve the device list
            Device.Commands.CommandList.Add(HermesCommandBuilder.CreateCMDBlock(HermesService.BLUETOOTH, 0,
                new byte[] { 1 }));
        }
        #endregion


        /// <summary>
        /// Callback for Bluetooth-Telegrams (CommandBlocks)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bluetooth_ReceivedCommandBlock(object sender, ReceivedCommandBlockEventArgs e)
        {
            Console.WriteLine("Received:");
            // Writes a hex dump of the received command data to the console, ten bytes per line,
            // each line starting with its offset. For example, 23 bytes give lines at offsets 00,
            // 0a and 14.
            for (int i = 0; i < e.Block.Commands.RawData.Length; i += 10)
            {
                Console.Write(i.ToString("x2") + ": ");
                for (int j = 0; j < 10; j++)
                    if (i + j < e.Block.Commands.RawData.Length)
                        Console.Write(e.Block.Commands.RawData[i + j].ToString("x2") + " ");
                Console.WriteLine("");
            }

            // ID 0 addresses this service itself. Any other ID addresses one individual
            // sub-service from the device list.
            if (e.Block.ID == 0) // Telegram for BlueToothService from Device
            {
                byte[] data = e.Block.Commands.RawData;
                byte command = data[0];

                switch (command)
                {
                    case 2: // device list received
                        {
                            int i = 1;
                            // Each old sub-service is stopped before the list is cleared, so none
                            // of them stays in use after the list is replaced.
                            foreach (BaseBlueToothService bbs in _bluetoothDevices)
                            {
                                bbs.StopUsage();
                            }
                            _bluetoothDevices.Clear();
                            // Layout after the command byte: one count byte, then for each service
                            // a two-byte device info followed by a two-byte service type, with i
                            // advancing as they are read. A count of 2 uses bytes 2 through 9.
                            int count = data[i++];
                            for (int j = 0; j < count; j++)
                            {
                                short deviceinfo = FromToBytes.BytesToInt16(data, ref i);
                                BTServiceType serviceType = (BTServiceType)FromToBytes.BytesToInt16(data, ref i);
                                // Only belt printers get a service object. Other types are logged
                                // and dropped, so they never appear in BTServices.
                                switch (serviceType)
                                {
                                    case BTServiceType.BELTPRINTER:
                                        _bluetoothDevices.Add(new BeltPrinter(this.Device, this, deviceinfo));
                                        break;
                                    default:
                                        Console.WriteLine("Unhandled Bluetooth-device-type " + ((short)serviceType).ToString("X") +
                                            " received in the Bluetooth Service");
                                        break;
                                }
                            }

                            //notify subscribers
                            if (_blueToothServiceListReceivedCallback != null)
                            {
                                // The callback is cleared after it runs, so each request gets
                                // exactly one notification. A list that arrives with no pending
                                // request still replaces the services.
                                _blueToothServiceListReceivedCallback();
                                _blueToothServiceListReceivedCallback = null;
                            }
                            break;
                        }
                    default:
                        Console.WriteLine("Unhandled command " + data[0].ToString("X") + " received in the Bluetooth Service");
                        break;
                }
            }
            else
            {
                BaseBlueToothService tmp = null;
                // Linear search in which the first sub-service with a matching ID receives the
                // telegram.
                foreach (BaseBlueToothService bbs in _bluetoothDevices)
                {
                    if (bbs.ID == e.Block.ID)
                    {
                        tmp = bbs;
                        break;
                    }
                }
                // A telegram whose ID matches no sub-service is only logged to the console.
                if (tmp == null)
                    Console.WriteLine("A telegram for the nonexistent Bluetooth subsystem with ID " 
                        + e.Block.ID + " has been received.");
                else
                    tmp.ClientTelegramReceived(e.Block);
            }
        }

    }
}
