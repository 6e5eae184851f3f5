/*
 * Models a handheld device. Its constructor stores the owner, serial number, type and progress,
 * starts it in the normal state and picks a font filename prefix from the device type. Version
 * strings are turned into two little-endian bytes and written to each stored firmware entry of the
 * requested type.
 */
using System;
using GALVONIA;
using GALVONIA.WelraNor.Devices;
using GALVONIA.WelraNor.Devices.Hermes;
using GALVONIA.WelraNor.Utils;
using GALVONIA.WelraNor.Devices.Classic;
using GALVONIA.WelraNor.Hermes.FileIO;
using GALVONIA.WelraNor.Hermes.Diagnostics;
using GALVONIA.WelraNor.Hermes.Maintenance;
using System.Xml.Serialization;
using System.Timers;
using System.Runtime.ConstrainedExecution;

namespace EldaTor
{
    class DeviceHandheld : Device
    {

        /// <summary>
        /// Dots are removed and the rest is parsed as one decimal number, low byte first. For
        /// example, "1.23" becomes 123, giving {123, 0}, and "3.00" becomes 300, giving {44, 1}.
        /// Bits above 16 are lost, and text that is not digits makes int.Parse throw.
        /// </summary>
        public void setVersion(FirmwareVersion.firmwareVersionTypes type, String versionNumber)
        {
            byte[] data = new byte[2];
            versionNumber = versionNumber.Replace(".", "");
            int fullVersionnumberInt = int.Parse(versionNumber);
            data[0] = (byte)fullVersionnumberInt;
            data[1] = (byte)(fullVersionnumberInt >> 8);

            setVersion(type, data);
        }


        /// <summary>
        /// Every entry of the given type is updated, not just the first. If nothing matches,
        /// nothing changes.
        /// </summary>
        public void setVersion(FirmwareVersion.firmwareVersionTypes type, byte[] versionNumber)
        {
            foreach (FirmwareVersion firmwareVersion in _firmwareVersions)
            {
                if (firmwareVersion._firmwareVersionType == type)
                {
                    firmwareVersion.setFirmwareVersionNumber(versionNumber);
                }
            }
        }





        /// <summary>
        /// LEO and LEO_2 share one prefix, and every other type gets the other one.
        /// </summary>
        public static String getFontFilenamePrefix(DeviceType devicetype) 
        {
            //find the right fontfilename prefix

            if ((devicetype == DeviceType.LEO_2) || (devicetype == DeviceType.LEO))
            {
                return "bb_oman.";
            }
            else
            {
                return "term1.";
            }
        }


        /** CONSTUCTOR **/
        public DeviceHandheld(EldaTor eldaTor, DeviceType devicetype, int serialnumber, int progress) : base()
        {
            _eldaTor = eldaTor;
            _serialnumber = serialnumber;
            _devicetype = devicetype;
            _progress = progress;

            //set the fontfilename
            //find the right fontfilename prefix

            _status = Stati.normal;
            FontFilename = getFontFilenamePrefix(devicetype);





        }

        /**************************************/
        /* functionality to start rangecheck  */
        public int startRangecheck()
        {
            return 0;
        }



    }
}
