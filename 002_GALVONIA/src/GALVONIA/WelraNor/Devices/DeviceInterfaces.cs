/*
 * Defines what a device exposes: its type, serial number and version, a free Tag object and
 * Transmit. Alongside it are a factory that builds a device from a power-on telegram or from a
 * type and serial number, a set of optional hardware features, and a repository that looks devices
 * up by serial number and raises events when one is added or removed.
 */
namespace GALVONIA.WelraNor.Devices {
    internal delegate void DeviceEventHandler(object sender, DeviceEventArgs e);
    internal interface IDevice {
        GALVONIADeviceType DeviceType {
            get;
        }
        int SerialNumber {
            get;
        }
        System.Version Version {
            get;
        }
        object Tag {
            get;
            set;
        }
        bool Transmit();
    }
    internal interface IDeviceFactory {
        IDevice CreateDevice(GALVONIA.WelraNor.Utils.ITelegram powerOnTele, GALVONIA.WelraNor.Utils.IOMCommOut output, GALVONIA.WelraNor.Utils.IOMCommIn input);
        IDevice CreateDevice(GALVONIADeviceType devType, int serialnumber, GALVONIA.WelraNor.Utils.IOMCommOut output, GALVONIA.WelraNor.Utils.IOMCommIn input);
    }
    internal interface IDeviceOptions {
        bool BluetoothAvailable {
            get;
            set;
        }
        bool OrderCardAvailable {
            get;
            set;
        }
        bool MagneticCardReaderAvailable {
            get;
            set;
        }
        bool ISOTransponderAvailable {
            get;
            set;
        }
        bool LegicTransponderAvailable {
            get;
            set;
        }
    }
    internal interface IDeviceRepository : System.IDisposable {
        event System.EventHandler<DeviceEventArgs> NewDevice;
        event System.EventHandler<DeviceEventArgs> DeviceRemoved;
        GALVONIA.WelraNor.Utils.IOMComm Comm {
            get;
        }
        /// <summary>
        /// Keyed by serial number, not by list position.
        /// </summary>
        IDevice this[int serialNumber] {
            get;
        }
    }
    /// <summary>
    /// Values are not contiguous: LEO 0, LEO_2 32, MAX 64, DON 128, HERMES 224, SOL 480, then 65281
    /// to 65286, with UNDEFINED at 65535, the largest 16-bit value.
    /// </summary>
    internal enum GALVONIADeviceType : int {
        DON = 128,
        LEO = 0,
        LEO_2 = 32,
        MAX = 64,
        HERMES = 224,
        SOL = 480,
        OMT = 65281,
        ROUTER = 65282,
        OMB = 65283,
        OMB_SLAVE = 65284,
        ROUTER_LIGHT = 65285,
        ROUTER_OMT = 65286,
        UNDEFINED = 65535,
    }
}
