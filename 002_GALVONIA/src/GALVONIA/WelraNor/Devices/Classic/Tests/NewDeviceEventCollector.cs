/*
 * A test helper that mirrors a device repository through its events. Each NewDevice appends the
 * device to Devices, and each DeviceRemoved deletes one matching entry. Devices therefore lists
 * the devices added and not yet removed since construction, and a device reported twice is stored
 * twice.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using GALVONIA.WelraNor.Devices.Classic;

namespace GALVONIA.WelraNor.Devices.Classic.Tests
{
    class NewDeviceEventCollector
    {
        public readonly IList<IDevice> Devices = new List<IDevice>();

        public NewDeviceEventCollector(IDeviceRepository devRepo)
        {
            devRepo.NewDevice += new EventHandler<DeviceEventArgs>(devRepo_NewDevice);
            devRepo.DeviceRemoved += new EventHandler<DeviceEventArgs>(devRepo_RemovedDevice);
        }

        private void devRepo_RemovedDevice(object sender, DeviceEventArgs e)
        {
            if (Devices.Contains(e.Device))
                Devices.Remove(e.Device);
        }

        void devRepo_NewDevice(object sender, DeviceEventArgs e)
        {
            Debug.WriteLine("NewDeviceEventCollector.devRepo_NewDevice dev=" + e.Device.ToString());
            Devices.Add(e.Device);
        }
    }
}
