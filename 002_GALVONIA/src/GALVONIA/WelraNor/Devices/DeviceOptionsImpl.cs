/*
 * Derives a device's optional hardware features from the data bytes of its power-on telegram, one
 * bit per feature. Flags that the data does not set stay false, and the setters let later code
 * override them.
 */
using GALVONIA.WelraNor.Utils;


namespace GALVONIA.WelraNor.Devices
{
    internal class DeviceOptionsImpl : IDeviceOptions
    {

#region Create Properties
        private bool _bluetoothAvailable;
        private bool _ordercardAvailable;
        private bool _magneticCardReaderAvailable;
        private bool _isoTransponderAvailable;
        private bool _legicTransponderAvailable;
#endregion

#region Construction
        internal DeviceOptionsImpl(ITelegramType0 powerOnTele)
        {
            byte[] powerOnTeleData = powerOnTele.TelegramData;
            // With fewer than 3 bytes every feature stays false.
            if (powerOnTeleData == null || powerOnTeleData.Length < 3)
            {
                return;
            }
            if ((powerOnTeleData[2] & 0x01) > 0)
                _ordercardAvailable = true;
            if ((powerOnTeleData[2] & 0x08) > 0)
                _bluetoothAvailable = true;
            // The magnetic card, ISO and Legic flags are read only when at least 22 bytes are
            // present; for example, byte 2 = 0x0F in a 10-byte telegram sets only order card and
            // bluetooth, while in a 22-byte telegram it also sets ISO and Legic.
            if (powerOnTeleData.Length < 22)
            {
                return;
            }
            else
            {
                if ((powerOnTeleData[21] & 0x01) > 0)
                    _magneticCardReaderAvailable = true;
                if ((powerOnTeleData[2] & 0x02) > 0)
                    _isoTransponderAvailable = true;
                if ((powerOnTeleData[2] & 0x04) > 0)
                    _legicTransponderAvailable = true;
            }
        }
#endregion

#region Properties

        public bool BluetoothAvailable
        {
            set { _bluetoothAvailable = value; }
            get { return _bluetoothAvailable; }
        }


        public bool OrderCardAvailable
        {
            set { _ordercardAvailable = value; }
            get { return _ordercardAvailable; }
        }


        public bool MagneticCardReaderAvailable
        {
            set { _magneticCardReaderAvailable = value; }
            get { return _magneticCardReaderAvailable; }
        }


        public bool ISOTransponderAvailable
        {
            set { _isoTransponderAvailable = value; }
            get { return _isoTransponderAvailable; }
        }


        public bool LegicTransponderAvailable
        {
            set { _legicTransponderAvailable = value; }
            get { return _legicTransponderAvailable; }
        }

#endregion 
    }
}
