/*
 * Keeps one shared record of which firmware updates are running and decides whether a new one may
 * start. isAllowedToUpdate returns "" to allow and a reason text to refuse. When it allows
 * FW_updating for a ROUTER or an OMB kind, it registers that device. A request for normal
 * unregisters it. Any other requested status is allowed without changing the record.
 */
using System;
using System.Collections.Generic;
using GALVONIA.WelraNor.Devices.Hermes;
using GALVONIA.WelraNor.Devices.Classic;
using GALVONIA.WelraNor.Devices;
using GALVONIA.WelraNor.Hermes.FileIO;
using GALVONIA.WelraNor.Hermes.Maintenance;
using GALVONIA.WelraNor.Utils;


namespace EldaTor
{
    // only one router - firmware-update at the same time on all OMB
    // only one OMB - firmware-update at every time
    // multiple-devices - firmware update at the same time
    // only one leo - firmware-update at every time
    // only one omt - firmware-update at every time
    class FirmwarePermissionManager
    {

        /// <summary>
        /// Created lazily by getInstance, so every caller shares the same record.
        /// </summary>
        private static FirmwarePermissionManager _firmwarePermissionManager;
        /// <summary>
        /// The router whose update is running, or null. While it is set, every FW_updating request
        /// is refused, including a repeated one from that router.
        /// </summary>
        Device _isROUTERFirmwareUpdateCurrentlyRunning = null;
        /// <summary>
        /// OMB, OMB_2 and OMB_SLAVE devices with a running update. The same device asked twice is
        /// added twice.
        /// </summary>
        List<Device> _OMBFirmwareUpdatesCurrentlyRunning = new List<Device>();

        public FirmwarePermissionManager()
        {

        }

        public static FirmwarePermissionManager getInstance()
        {
            if (_firmwarePermissionManager == null)
            {
                _firmwarePermissionManager = new FirmwarePermissionManager();
            }
            return _firmwarePermissionManager;
        }

        public string isAllowedToUpdate(Device dev, Device.Stati requestedStatus)
        {
            // Stays "" on every allowed path, so callers can treat a non-empty result as a
            // refusal.
            String result = "";

            if (requestedStatus == Device.Stati.FW_updating)
            {
                if (_isROUTERFirmwareUpdateCurrentlyRunning != null)
                {
                    return "not possible due to ROUTER update currently running on device: " + _isROUTERFirmwareUpdateCurrentlyRunning.ToString();
                }

                // While any OMB update runs, DON, MAX, LEO_2 and the type whose value is 0 are
                // refused. Other types may still start.
                if(_OMBFirmwareUpdatesCurrentlyRunning.Count > 0 && (dev.Devicetype == Device.DeviceType.DON || dev.Devicetype == Device.DeviceType.MAX || dev.Devicetype == 0 || dev.Devicetype == Device.DeviceType.LEO_2))
                {
                    // Lists the running OMB devices by their ToString, separated by commas.
                    return "not possible due to OMB update currently running on device: " + string.Join(", ", _OMBFirmwareUpdatesCurrentlyRunning);
                }

                //register the update to the list
                if (dev.Devicetype == Device.DeviceType.ROUTER)
                {
                    _isROUTERFirmwareUpdateCurrentlyRunning = dev;
                }
                if ((dev.Devicetype == Device.DeviceType.OMB) || (dev.Devicetype == Device.DeviceType.OMB_2) || (dev.Devicetype == Device.DeviceType.OMB_SLAVE))
                {
                    _OMBFirmwareUpdatesCurrentlyRunning.Add(dev);
                }
            }

            if (requestedStatus == Device.Stati.normal)
            {
                //remove the update to the list
                if (dev.Devicetype == Device.DeviceType.ROUTER)
                {
                    _isROUTERFirmwareUpdateCurrentlyRunning = null;
                }
                if ((dev.Devicetype == Device.DeviceType.OMB) || (dev.Devicetype == Device.DeviceType.OMB_2) || (dev.Devicetype == Device.DeviceType.OMB_SLAVE))
                {
                    try
                    {
                        // List.Remove takes out one occurrence and returns false if the device is
                        // absent.
                        _OMBFirmwareUpdatesCurrentlyRunning.Remove(dev);
                    }
                    catch (Exception )
                    {
                        //da kann man nichts machen
                    }
                }
            }
            return result;
        }
    }

}
