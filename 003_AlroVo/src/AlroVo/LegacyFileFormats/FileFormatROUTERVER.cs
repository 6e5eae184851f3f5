/*
 * Turns a RouterVer firmware file into a list of flash-write blocks for OMB, ROUTER or OMT
 * devices. The constructor checks the device type and the file, reads the 16 header bytes only to
 * confirm they exist, and sets the start sector and sector count from the device type.
 * getUpdateTelegrams then reopens the file, seeks to start sector * 128 and emits one 131-byte
 * block per sector, optionally followed by a one-byte block. The readiness flag is static, so all
 * instances share it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using AllaVik;

namespace AlroVo.LegacyFileFormats
{
    /// <summary>
    /// a RouterVer-File consists of:
    /// - 16 header bytes
    /// - the payload data begins at src-address startsector * 128
    /// </summary>
    class FileFormatROUTERVER
    {
      private string _absoluteFirmwareFilename;
      private FileStream _fs;

      /// <summary>
      /// Device types the constructor accepts; a new list is returned on each call.
      /// </summary>
      public static List<DeviceType> supportedDeviceTypes()
      {
        List<DeviceType> returnValue = new List<DeviceType>();
        returnValue.Add(DeviceType.OMB);
        returnValue.Add(DeviceType.ROUTER);
        returnValue.Add(DeviceType.OMT);
        return returnValue;
      }

      private int _startsector = 0;
      private int _sectorlength = 0;
      private int _targetsector = 0;

      public FileFormatROUTERVER(string absoluteFirmwareFilename, DeviceType deviceType)
      {
        _absoluteFirmwareFilename = absoluteFirmwareFilename;

        bool firmwareTo = false;
        StringBuilder exceptionMessage = new StringBuilder();
        // The loop stops at a match, so on failure the message lists all supported types; the
        // trailing ", " is then removed.
        foreach (DeviceType dt in supportedDeviceTypes())
        {
          exceptionMessage.Append(dt.ToString() + ", ");
          if (dt == deviceType)
          {
            firmwareTo = true;
            break;
          }
        }

        if (!firmwareTo)
        {
          exceptionMessage.Remove(exceptionMessage.Length - 2, 2);
          exceptionMessage.Insert(0, "FileFormatROUTERVER expects one of the following device-types: ");
          ZalmetroLog.WriteLine(exceptionMessage.ToString());
          throw new ArgumentException(exceptionMessage.ToString(), "deviceType");
        }

        if (!File.Exists(absoluteFirmwareFilename))
        {
          string s = "Firmware-file does not exist: " + absoluteFirmwareFilename;
          ZalmetroLog.WriteLine(s);
          throw new ArgumentException(s, "absoluteFirmwareFilename");
        }

        // The 16 header bytes are read only to check that the file is long enough; their values
        // are not used, and the file is closed again.
        _fs = File.OpenRead(absoluteFirmwareFilename);
        byte[] buffer = new byte[16];
        if (_fs.Read(buffer, 0, 16) != 16)
        {
          string s = "Could not read the first 16 header bytes of firmware-file: " + absoluteFirmwareFilename;
          ZalmetroLog.WriteLine(s);
          throw new System.IO.InvalidDataException(s);
        }
        _fs.Close();

        // OMB and ROUTER use 448 sectors starting at sector 192; OMT uses 576 sectors starting at
        // sector 64.
        if (deviceType == DeviceType.OMB || deviceType == DeviceType.ROUTER)
        {
          _startsector = 192;
          _sectorlength = 448;

        }
        if (deviceType == DeviceType.OMT)
        {
          _startsector = 64;
          _sectorlength = 576; // 64 * 1024 / 128 +  8 * 1024 / 128
        }

        _targetsector = _startsector;

        _initialized = true;

      }

      /// <summary>
      /// Returns an empty list unless a constructor has completed. Each block is the instruction
      /// byte, target sector low, target sector high and 128 file bytes, with target sectors
      /// counting up from the start sector. For OMB, the first block reads file offset 192 * 128 =
      /// 24576 and is addressed 0xC0 0x00.
      /// </summary>
      public LinkedList<byte[]> getUpdateTelegrams(bool appendRebootBlock, bool useOMTROuterInstr)
      {
        LinkedList<byte[]> data = new LinkedList<byte[]>();

        if (_initialized)
        {
          _fs = File.OpenRead(_absoluteFirmwareFilename);

          long src = _startsector * 128;
          _fs.Seek(src, SeekOrigin.Begin);
          _targetsector = _startsector;
          byte instrcode = (byte)0x80;
          // useOMTROuterInstr switches the instruction byte from 0x80 to 0x8D for every block.
          if (useOMTROuterInstr) instrcode = (byte)0x8D;
          for (int sectorcount = 0; sectorcount < _sectorlength; sectorcount++)
          {
            byte[] one = new byte[131];
            _fs.Read(one, 3, 128);

            // erstes byte is instrcode
            one[0] = instrcode;

            //ziel-adresse
            one[2] = (byte)(_targetsector >> 8);
            one[1] = (byte)(_targetsector & 0xFF);

            string text = string.Format("Block:{0} src:{1:X08} dst:{2:X08} bytes:{3:X02} {4:X02} {5:X02} {6:X02}...{7:X02} {8:X02} {9:X02}",
              sectorcount, (src + sectorcount * 128), (src + sectorcount * 128), one[0], one[1], one[2], one[3], one[128], one[129], one[130]);
            _targetsector++;

            data.AddLast(one);
          }

          // The optional final block is a single zero byte.
          if (appendRebootBlock)
          {
            byte[] lastbuffer = new byte[1];

            data.AddLast(lastbuffer);
          }

          _fs.Close();
        }

        return data;
      }
      /// <summary>
      /// Static, so any successful constructor sets it, and it then stays true for all instances.
      /// </summary>
      private static bool _initialized = false;
    }
}
