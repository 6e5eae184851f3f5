using System;
using System.IO;
using GALVONIA.WelraNor.Devices.Classic;

namespace EldaTor.LegacyFileFormats
{
    /// <summary>
    /// Router / OMB firmware in the RouterVer file format: 16 header bytes, the payload from
    /// sector 192 (file offset 192 * 128) on, 448 sectors of 128 bytes. update() sends each sector
    /// as 0x80, target sector low, high and the 128 bytes, then the one-byte reboot block, through
    /// the router's driver device; the progress follows the SEND_BUF_SIZE statistic.
    /// A missing or short file is logged and leaves the instance unusable (update does nothing),
    /// so the firmware catalogue goes on with the other device types.
    /// </summary>
    internal class FileFormatROUTERVER
    {
        private const int StartSector = 192;
        private const int SectorLength = 448;

        private string _absoluteFirmwareFilename;
        private bool _valid = false;

        public FileFormatROUTERVER(string absoluteFirmwareFilename)
        {
            _absoluteFirmwareFilename = absoluteFirmwareFilename;
            if (!File.Exists(absoluteFirmwareFilename))
            {
                Logger.log(Logger.Type.FirmewareFileInfo, "Firmware-file does not exist: " + absoluteFirmwareFilename);
                return;
            }
            using (FileStream fs = File.OpenRead(absoluteFirmwareFilename))
            {
                byte[] header = new byte[16];
                if (fs.Read(header, 0, 16) != 16)
                {
                    Logger.log(Logger.Type.FirmewareFileInfo, "Could not read the first 16 header bytes of firmware-file: " + absoluteFirmwareFilename);
                    return;
                }
            }
            _valid = true;
        }

        public void update(Device dev)
        {
            if (!_valid)
                return;

            IClassicDevice router = (IClassicDevice)((DeviceRouter)dev).WelraNordevice;
            dev.maxProgressValue = SectorLength + 1;

            using (FileStream fs = File.OpenRead(_absoluteFirmwareFilename))
            {
                fs.Seek(StartSector * 128, SeekOrigin.Begin);
                int targetSector = StartSector;
                for (int i = 0; i < SectorLength; i++)
                {
                    byte[] block = new byte[3 + 128];
                    fs.Read(block, 3, 128);
                    block[0] = 0x80;
                    block[1] = (byte)(targetSector & 0xFF);
                    block[2] = (byte)(targetSector >> 8);
                    targetSector++;
                    router.Commands.SendSequence(block);
                    router.Transmit();
                }
            }
            // followed from the last block on: the buffer can drain between two blocks while they are queued
            dev.getEldator().activateStatisticsManager(dev);
            // The reboot block is a single zero byte.
            router.Commands.SendSequence(new byte[1]);
            router.Transmit();
        }
    }
}
