/*
 * Describes one firmware image for a device type and decides whether it should replace another.
 * Comparison runs through isBetterThan. Font and BLYMenuCard images are judged by codepage in
 * hasBetterCodepage, which reads the requested codepage from the shared EldaTor instance. Other
 * types win when force mode is on or when isNewVersion finds a higher two-byte version number.
 */
using System;
using System.Collections.Generic;
using LANSAVAN.Customers.Galvonia.Helpers;

namespace EldaTor
{
    class FirmwareVersion
    {
        private string _filename;
        public Device.DeviceType _deviceType;
        public firmwareVersionTypes _firmwareVersionType;
        private string _codepage = "";
        /// <summary>
        /// The constructor creates this as a two-element array. The array overload of
        /// setFirmwareVersionNumber replaces the reference outright, so its length is then whatever
        /// the caller passed. isNewVersion and ToString read indices 0 and 1.
        /// </summary>
        public byte[] _firmwareVersionNumber;

        public string Codepage
        {
            get { return _codepage; }
            set { _codepage = value; }
        }

        /// <summary>
        /// Builds a three-character string, one character per byte via clsVB.Chr, from data[offset]
        /// through data[offset + 2]. data must hold at least offset + 3 bytes or indexing throws.
        /// </summary>
        public static string codepageBytesToString(byte[] data, int offset)
        {
            string codepage = "";
            codepage += clsVB.Chr(data[offset]);
            codepage += clsVB.Chr(data[offset + 1]);
            codepage += clsVB.Chr(data[offset + 2]);
            return codepage;
        }

        public enum firmwareVersionTypes
        {
            notavailable = 0,
            Font = 1,
            Online = 2,
            Online2 = 3,
            Online3 = 4,
            Setup = 5,
            Desktop = 6,
            Icon = 7,
            BLYMenuCard = 8,
            FirmwareUpdatedSuccessfullyMessage = 9
        }

        public FirmwareVersion()
        {
            _firmwareVersionNumber = new byte[2];
        }

        public void setFirmwareVersionNumber(byte[] firmwareVersionNumber)
        {
            _firmwareVersionNumber = firmwareVersionNumber;
        }

        /// <summary>
        /// Writes into the existing array in place, so it relies on the array still having at least
        /// two elements, as the constructor's array has.
        /// </summary>
        public void setFirmwareVersionNumber(byte lsb, byte msb)
        {
            _firmwareVersionNumber[0] = lsb;
            _firmwareVersionNumber[1] = msb;
        }

        private string Filename
        {
            get { return _filename; }
            set { _filename = value; }
        }

        public bool isCodepageValidationRequired
        {
            get
            {
                // Only BLYMenuCard and Font return true. Every other type, notavailable included,
                // is judged by version number in isBetterThan. Each read of this property also
                // writes a console line.
                if (_firmwareVersionType == firmwareVersionTypes.BLYMenuCard || _firmwareVersionType == firmwareVersionTypes.Font)
                {
                    Console.WriteLine("this type of firmware needs codepage validation: " + _firmwareVersionType);
                    return true;
                }
                else
                {
                    Console.WriteLine("this type of firmware doesn't need codepage validation: " + _firmwareVersionType);
                    return false;
                }
            }
        }
        /// <summary>
        /// The device prefix loses trailing dots before the extension is added. For example, a
        /// prefix "x." with CODEPAGE_1252 gives "x.252", and CODEPAGE_850 gives "x.fnt". A codepage
        /// missing from the table throws KeyNotFoundException.
        /// </summary>
        public static string getFontFilename(EldaTor.Codepages codepage, Device.DeviceType deviceType)
        {
            string prefix = DeviceHandheld.getFontFilenamePrefix(deviceType).TrimEnd('.');
            Dictionary<EldaTor.Codepages, string> codepageTranslation = new Dictionary<EldaTor.Codepages, string>()
            {
                { EldaTor.Codepages.CODEPAGE_850,prefix+".fnt"},
                { EldaTor.Codepages.CODEPAGE_852,prefix+".852"},
                { EldaTor.Codepages.CODEPAGE_1253,prefix+".253"},
                { EldaTor.Codepages.CODEPAGE_1252,prefix+".252"},
                { EldaTor.Codepages.CODEPAGE_1251,prefix+".251"},
                { EldaTor.Codepages.CODEPAGE_1250,prefix+".250"},
                { EldaTor.Codepages.CODEPAGE_1257,prefix+".257"}
            };
            return codepageTranslation[codepage];
        }

        /// <summary>
        /// Returns true only when this firmware's codepage matches the one requested from the
        /// EldaTor instance, and either force mode is on or the other firmware has a different
        /// codepage. A codepage missing from the table throws KeyNotFoundException.
        /// </summary>
        public bool hasBetterCodepage(FirmwareVersion otherFirmware)
        {
            EldaTor.Codepages currentCodepageToUpdate = LibManager.getEldaTorInstance().Codepage;
            Dictionary<EldaTor.Codepages, String> codepageStringTranslation = new Dictionary<EldaTor.Codepages, String>();
            codepageStringTranslation.Add(EldaTor.Codepages.CODEPAGE_850, "STD");
            codepageStringTranslation.Add(EldaTor.Codepages.CODEPAGE_852, "852");
            codepageStringTranslation.Add(EldaTor.Codepages.CODEPAGE_1253, "253");
            codepageStringTranslation.Add(EldaTor.Codepages.CODEPAGE_1252, "252");
            codepageStringTranslation.Add(EldaTor.Codepages.CODEPAGE_1251, "251");
            codepageStringTranslation.Add(EldaTor.Codepages.CODEPAGE_1250, "250");
            codepageStringTranslation.Add(EldaTor.Codepages.CODEPAGE_1257, "257");

            Console.Write(_firmwareVersionType + ": installed firmware's codepage '" + Codepage + "' other firmware's codepage: '" + otherFirmware.Codepage + "' requested firmware's codepage '" + codepageStringTranslation[currentCodepageToUpdate] + "':");
            // For example, a requested CODEPAGE_1250 becomes "250", so only a Codepage of exactly
            // "250" goes on; CODEPAGE_850 is compared with "STD". If this test fails, force mode
            // is never consulted and the result is false.
            if (Codepage.Equals(codepageStringTranslation[currentCodepageToUpdate]))
            {
                if (EldaTor.isFirmwareUpdateForceMode())
                {
                    return true;
                }
                else if (otherFirmware.Codepage.Equals(Codepage))
                {
                    // no better codepage has been found: both have the requested codepage
                }
                else
                {
                    // other firmware version was on the wrong codepage
                    Console.WriteLine("is better");
                    return true;
                }
            }
            Console.WriteLine("is not better");
            return false;
        }

        public bool isNewVersion(FirmwareVersion otherFirmware)
        {
            // Index 0 decides, and index 1 is compared only on a tie; equal versions give false.
            // For example, {2,5} against {2,3} is true, {2,3} against {2,3} is false, and {1,9}
            // against {2,0} is false.
            if (_firmwareVersionNumber[0] > otherFirmware._firmwareVersionNumber[0])
            {
                return true;
            }
            else if (_firmwareVersionNumber[0] == otherFirmware._firmwareVersionNumber[0])
            {
                if (_firmwareVersionNumber[1] > otherFirmware._firmwareVersionNumber[1])
                {
                    return true;
                }
            }
            return false;
        }



        public bool isBetterThan(FirmwareVersion otherFirmware)
        {
            bool forced = EldaTor.isFirmwareUpdateForceMode();
            // For codepage-validated types the version number is ignored. Force mode is then
            // handled inside hasBetterCodepage, which still requires a codepage match first.
            if (isCodepageValidationRequired)
            {
                return hasBetterCodepage(otherFirmware);
            }
            else
            {
                if (EldaTor.isFirmwareUpdateForceMode())
                {
                    return true;
                }
                else if (isNewVersion(otherFirmware))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        public override string ToString()
        {
            string log = "";
            log += _deviceType;
            log += " type:" + _firmwareVersionType;
            // The array overload of setFirmwareVersionNumber can store null here, so the version
            // part is skipped in that case. An empty Codepage is left out of the text.
            if (_firmwareVersionNumber != null)
            {
                log += " versionNumber: lowbyte:" + _firmwareVersionNumber[0] + " highbyte:" + _firmwareVersionNumber[1];
            }
            if (Codepage != "")
            {
                log += " Codepage: " + Codepage;
            }
            return log;
        }
    }
}
