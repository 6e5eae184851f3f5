/*
 * Builds and keeps a static, process-wide list of firmware images that are available for device
 * updates, found by probing files under a firmware root folder for each device type. Font files
 * are read per codepage, and their version and codepage come from the file's last five bytes.
 * Desktop and online images are named in application settings and are accepted only when their
 * header text and signature bytes match. initAvailableFirmwareVersions must run first, because it
 * sets the root path that every per-device probe builds on. Setting BLYFileName to an existing
 * file swaps in BLY menu-card entries, and each pass ends by logging the whole list.
 */
namespace EldaTor
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using LANSAVAN.Customers.Galvonia.Helpers;
    using global::EldaTor.LegacyFileFormats;

    internal class ClassicFWUpdater
    {
        /// <summary>
        /// All callers share this list. The probes only append to it, and the BLYFileName setter
        /// removes nothing but BLY menu-card entries.
        /// </summary>
        public static List<FirmwareVersion> _availableFirmwareVersions = new List<FirmwareVersion>();
        private static string _blyFileName = "";
        public static string _firmwarePath;

        public static string BLYFileName
        {
            get { return _blyFileName; }
            // A path that does not exist is silently ignored, which leaves the previous file name
            // and the list unchanged.
            set
            {
                if (File.Exists(value))
                {
                    _blyFileName = value;
                    // Old BLY entries are removed before the new ones are added, so setting the
                    // property twice still leaves exactly one MAX entry and one DON entry.
                    _availableFirmwareVersions.RemoveAll(removeBLYFiles);
                    //always register the BLYFile as available as it is latest version 
                    FirmwareVersion fw = new FirmwareVersion();
                    fw._deviceType = Device.DeviceType.MAX;
                    fw._firmwareVersionType = FirmwareVersion.firmwareVersionTypes.BLYMenuCard;
                    _availableFirmwareVersions.Add(fw);
                    fw = new FirmwareVersion();
                    fw._deviceType = Device.DeviceType.DON;
                    fw._firmwareVersionType = FirmwareVersion.firmwareVersionTypes.BLYMenuCard;
                    _availableFirmwareVersions.Add(fw);
                    dumpAvailableFirmwareVersions();
                }
            }
        }

        /// <summary>
        /// Every DeviceType value is probed in enum order. Entries are appended and never cleared
        /// here, so a second call adds another full set.
        /// </summary>
        public static void initAvailableFirmwareVersions(string firmwarepath)
        {
            ClassicFWUpdater._firmwarePath = firmwarepath;
            foreach (Device.DeviceType devType in Enum.GetValues(typeof(Device.DeviceType)))
            {
                initAvailableFirmwareVersion(devType);
            }
            dumpAvailableFirmwareVersions();
        }

        public static void initAvailableFirmwareVersion(Device.DeviceType deviceType)
        {
            // In menu card designer mode no entries are registered for any device type.
            if (LibManager.getEldaTorInstance().MenuCardDesignerMode == true)
                return;

            FirmwareVersion fw = null;
            string fileName, fullPath;

            if (deviceType == Device.DeviceType.ROUTER || deviceType == Device.DeviceType.OMB)
            {
                fileName = EldaTor._appSettings["updateable_" + deviceType + "_image"];
                fullPath = Path.Combine(Path.Combine(_firmwarePath, deviceType.ToString()), fileName);
                FileFormatROUTERVER omanupdate = new FileFormatROUTERVER(fullPath);
            }
            if (deviceType == Device.DeviceType.OMB_2)
            {
                fileName = EldaTor._appSettings["updateable_" + deviceType + "_image"];
                fullPath = Path.Combine(Path.Combine(_firmwarePath, deviceType.ToString()), fileName);
                FileFormatROUTERVER omanupdate = new FileFormatROUTERVER(fullPath);
            }


            // check for new firmware files:
            foreach (EldaTor.Codepages cp in Enum.GetValues(typeof(EldaTor.Codepages)))
            {
                // There is one candidate font file per codepage value, at
                // root/deviceType/fontfile. The path is joined with "/" rather than Path.Combine.
                string fontFileName = _firmwarePath + "/" + deviceType + "/" + FirmwareVersion.getFontFilename(cp, deviceType);
                if (File.Exists(fontFileName))
                {
                    try
                    {
                        BinaryReader br = new BinaryReader(File.Open(fontFileName, FileMode.Open));
                        // A size other than 49152 bytes is only reported. The trailer is still
                        // read from the end of the file.
                        if (br.BaseStream.Length != 49152)
                        {
                            Console.WriteLine("ERROR!!! Font file has " + br.BaseStream.Length + " byte, expected 49152");
                        }
                        // The last five bytes hold the font's version information. Bytes 4 and 3
                        // are passed as the version number in that order, and the codepage string
                        // is decoded from the array starting at index 0.
                        br.BaseStream.Position = br.BaseStream.Length - 5;
                        byte[] bytearr = br.ReadBytes(5); // = firmware version der font-datei
                        br.Close();
                        fw = new FirmwareVersion();
                        fw._deviceType = deviceType;
                        fw.setFirmwareVersionNumber(bytearr[4], bytearr[3]);
                        fw.Codepage = FirmwareVersion.codepageBytesToString(bytearr, 0);
                        fw._firmwareVersionType = FirmwareVersion.firmwareVersionTypes.Font;
                        _availableFirmwareVersions.Add(fw);
                        Console.WriteLine("registered frimwareVersion: " + fw);
                    }
                    catch (Exception)
                    {
                        // A failure to open or read this font skips only this codepage, and the
                        // loop goes on with the remaining codepages.
                        Console.WriteLine("ERROR! could not open: " + fontFileName + " for reading. file not available for firmware updates");
                    }
                }
            }

            // Each name forms the settings key updateable_<deviceType>_<name>. A device type
            // without that key is skipped for that name.
            string[] regkey = {"desktop", "online"}; // "setup" is not offered by ZalmetroTools   
            foreach (string s in regkey)
            {
                BinaryReader br = null;

                if (EldaTor._appSettings.ContainsKey("updateable_" + deviceType + "_" + s) == false)
                    continue;
                fileName = EldaTor._appSettings["updateable_" + deviceType + "_" + s];
                fullPath = Path.Combine(Path.Combine(_firmwarePath, deviceType.ToString()), fileName);
                if (File.Exists(fullPath))
                {
                    br = new BinaryReader(File.Open(fullPath, FileMode.Open));
                    // The 48-byte header carries the version in bytes 0 and 1, the signature in
                    // bytes 2 to 5, and the label text after that.
                    byte[] mainbytearr = br.ReadBytes(48);
                    string check = "";
                    //copyright letter cocatenation starts at byte 0x08
                    for (int p = 8; p < 48; p += 2)
                    {
                        // The text is stored as two-byte units and only the second byte of each
                        // unit is kept. Indices 9, 11 and so on up to 47 give a 20-character
                        // string.
                        string sLetter = clsVB.Chr(mainbytearr[p + 1]);
                        check += sLetter;
                    }
                    // The label found inside the file decides the firmware type, not the settings
                    // key the file came from, and a file with no known label is not registered.
                    if (check.Contains("Desktop"))
                    {
                        if (isCorrectFirmwareSIgnature(mainbytearr))
                        {
                            fw = new FirmwareVersion();
                            fw._deviceType = deviceType;
                            fw.setFirmwareVersionNumber(mainbytearr[0], mainbytearr[1]);
                            fw._firmwareVersionType = FirmwareVersion.firmwareVersionTypes.Desktop;
                            _availableFirmwareVersions.Add(fw);
                        }
                    }
                    else if (check.Contains("Onlin"))
                    {
                        if (isCorrectFirmwareSIgnature(mainbytearr))
                        {
                            fw = new FirmwareVersion();
                            fw._deviceType = deviceType;
                            fw.setFirmwareVersionNumber(mainbytearr[0], mainbytearr[1]);
                            fw._firmwareVersionType = FirmwareVersion.firmwareVersionTypes.Online;
                            _availableFirmwareVersions.Add(fw);
                        }
                    }
                    else if (check.Contains("Setup"))
                    {
                        if (isCorrectFirmwareSIgnature(mainbytearr))
                        {
                            fw = new FirmwareVersion();
                            fw._deviceType = deviceType;
                            fw.setFirmwareVersionNumber(mainbytearr[0], mainbytearr[1]);
                            fw._firmwareVersionType = FirmwareVersion.firmwareVersionTypes.Setup;
                            _availableFirmwareVersions.Add(fw);
                        }
                    }
                }
                if (br != null)
                    br.Close();
            }
        }

        /// <summary>
        /// Compares bytes 2 to 5 with a fixed four-byte pattern. The caller must supply at least
        /// six bytes.
        /// </summary>
        private static bool isCorrectFirmwareSIgnature(byte[] atLeastTheFirstSixBytesOfFile)
        {
            return atLeastTheFirstSixBytesOfFile[2] == 0x55 &&
                   atLeastTheFirstSixBytesOfFile[3] == 0xAA &&
                   atLeastTheFirstSixBytesOfFile[4] == 0xA5 &&
                   atLeastTheFirstSixBytesOfFile[5] == 0x5A;
        }

        public static void dumpAvailableFirmwareVersions()
        {
            foreach (FirmwareVersion fw in _availableFirmwareVersions)
            {
                Logger.log(Logger.Type.FirmwareVersionInfo, "successfully determined available Firmware: " + fw);
            }
        }

        /// <summary>
        /// This is the RemoveAll predicate that the BLYFileName setter uses to clear previous BLY
        /// menu-card entries.
        /// </summary>
        private static bool removeBLYFiles(FirmwareVersion firmwareVersion)
        {
            return firmwareVersion._firmwareVersionType == FirmwareVersion.firmwareVersionTypes.BLYMenuCard;
        }
    }
}
