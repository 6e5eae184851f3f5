/*
 * Builds the flash payloads for the device that ZalmetroProtocol holds as the one being rescued.
 * That device must match the requested serial number and have a firmware file on disk. Its Kind
 * then picks the update builder that reads the file. Every failure returns null, so callers must
 * handle null as "nothing to send".
 */
using System;
using System.Collections.Generic;
using System.IO;
using AlroVo;
using AlroVo.LegacyFileFormats;

namespace AllaVik.FirmwareData
{
    internal class FirmwareData
    {
        /// <summary>
        /// The payloads of the ROUTER_CMD telegrams that flash the device being rescued, built from
        /// its firmware file by the builder of its kind; null when there is no firmware for it.
        /// </summary>
        public static LinkedList<byte[]> getFirmwareBytes(int serialNumber)
        {
            IUpdateable device = ZalmetroProtocol.getInstance().Iupdateable;
            // AbsolutePath is empty when the settings name no file for this kind, and File.Exists
            // returns false for an empty path, so that case also ends here.
            if (device == null || device.SerialNumber != serialNumber || !File.Exists(device.AbsolutePath))
            {
                ZalmetroLog.WriteLine("no firmware for device " + serialNumber);
                return null;
            }
            // AbsolutePath is read once and kept, because each read goes back to the
            // configuration.
            string path = device.AbsolutePath;
            try
            {
                // A kind with no case below logs nothing and reaches the final return null.
                switch (device.Kind)
                {
                    case FWNetworkDeviceType.OMB2:
                        return Omb2Update.getWriteFlashTelegrams(path, true);
                    case FWNetworkDeviceType.OMB3:
                        return Omb3Update.getWriteFlashTelegrams(path, true);
                    case FWNetworkDeviceType.Router2:
                        return Omr2Update.getWriteFlashTelegrams(path, true);
                    case FWNetworkDeviceType.Router:
                        return new FileFormatROUTERVER(path, DeviceType.ROUTER).getUpdateTelegrams(true, false);
                    // Master and slave OMTs share the OMT file format and the same update
                    // telegrams.
                    case FWNetworkDeviceType.OMT_Master:
                    case FWNetworkDeviceType.OMT_Slave:
                        return new FileFormatROUTERVER(path, DeviceType.OMT).getUpdateTelegrams(true, false);
                }
            }
            catch (Exception e)
            {
                // An unreadable or malformed file does not propagate as an exception: only its
                // message is logged, and null is returned.
                ZalmetroLog.WriteLine("firmware " + path + " not usable: " + e.Message);
            }
            return null;
        }
    }
}
