/*
 * A SOL Hermes device that adds int resource and data checksums, plus access to Bluetooth,
 * messaging and the device service; IDevice also comes in through IHermesDevice.
 */
using GALVONIA.WelraNor.Devices;
using GALVONIA.WelraNor.Hermes.Bluetooth;
using GALVONIA.WelraNor.Hermes.DeviceService;
using GALVONIA.WelraNor.Hermes.Messaging;

namespace GALVONIA.WelraNor.Hermes
{
    internal interface ISol : IHermesDevice, IDevice
    {
        int ResourceChecksum { get; }

        int DataChecksum { get; }

        IBluetooth Bluetooth { get; }

        IMessaging Messaging { get; }

        IDeviceService DeviceService { get; }
    }
}
