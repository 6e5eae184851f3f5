/*
 * Reads a firmware file whose 16-byte header gives the start sector, sector count and target
 * sector. It turns the file into flash-write blocks: a three-byte erase block, then one 131-byte
 * block per sector, then an optional one-byte block. getIfForTD145Slash5 uses the same header to
 * inspect the first two payload bytes.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace AlroVo
{
  class Omb2Update
  {
    /// <summary>
    /// Header words are little-endian: bytes 8–9 hold the start sector, 10–11 the sector count and
    /// 12–13 the target sector. For example, 00 01 10 00 C0 00 gives start 256, count 16 and target
    /// 192. The stream is returned open, positioned after the header, and the caller must close it.
    /// </summary>
    private static FileStream GetHeaderData(string path, out int startsector, out int sectorlength, out int targetsector)
    {
      FileStream ret = null;
      if (!File.Exists(path))
      {
        string s = "File does not exist: " + path;
        ZalmetroLog.WriteLine(s);
          throw new ArgumentException(s);
      }
      ret = File.OpenRead(path);
      byte[] buffer = new byte[16];
      if (ret.Read(buffer, 0, 16) != 16)
      {
        string s = "Could not read th first 16 header bytes of firmware-file: " + path;
        ZalmetroLog.WriteLine(s);
        throw new System.IO.InvalidDataException(s);
      }
      int startaddress = (buffer[1] << 8 | buffer[0]);
      int datalength = (buffer[3] << 8 | buffer[2]);
      int endaddress = (buffer[5] << 8 | buffer[4]);
      int enddatalength = (buffer[7] << 8 | buffer[6]);

      startsector = (buffer[9] << 8 | buffer[8]);
      sectorlength = (buffer[11] << 8 | buffer[10]);
      targetsector = (buffer[13] << 8 | buffer[12]);
      
      return ret;
    }

    /// <summary>
    /// True only when the two bytes at the payload start (start sector * 0x80) are 0x22 then 0x10;
    /// false if fewer than two bytes can be read.
    /// </summary>
    public static bool getIfForTD145Slash5(string absoluteFirmwareFilename)
    {
      int startSector;
      int sectorLength;
      int targetSector;
      FileStream fs = GetHeaderData(absoluteFirmwareFilename, out startSector, out sectorLength, out targetSector);
      byte[] marker = new byte[2];
      long src = startSector * 0x80;
      fs.Seek(src, SeekOrigin.Begin);
      if (fs.Read(marker, 0, 2) != 2)
      {
        return false;
      }
      fs.Close();
      return marker[0] == 0x22 && marker[1] == 0x10;
    }

    public static System.Collections.Generic.LinkedList<byte[]> getWriteFlashTelegrams(string absoluteFirmwareFilename, bool appendRebootBlock)
    {
      LinkedList<byte[]> instructionDataCollector = new LinkedList<byte[]>();


        int startSector;
        int sectorLength;
        int targetSector;
        FileStream fs=GetHeaderData(absoluteFirmwareFilename,out startSector,out sectorLength, out targetSector);
        // The erase block always comes first in the list.
        byte[] erase = new byte[]{0x80,0x55,0xAA};
        instructionDataCollector.AddLast(erase);


        int hexsector = targetSector;
        byte[] data = new byte[0x80 + 3];
        // With start sector 256, reading begins at file offset 256 * 128 = 32768, and blocks are
        // addressed target, target + 1, and so on.
        long src = startSector*0x80;
        fs.Seek(src,SeekOrigin.Begin);
        for (int i = 0; i < sectorLength; i++)
        {
          // data is reused across iterations, so a short last sector is filled up with zeros
          // rather than keeping the previous sector's tail bytes; each block is copied out below.
          int got = 0;
          int n;
          // Keeps reading until the sector's 128 bytes are in or the file ends, because one Read
          // can return fewer bytes than asked.
          while (got < 0x80 && (n = fs.Read(data, 3 + got, 0x80 - got)) > 0)
          {
            got += n;
          }
          // Reaching the end before any byte of a sector means the header's sector count exceeds
          // the file; the stream is closed before throwing.
          if (got == 0)
          {
            fs.Close();
            string s = "Firmware-file is shorter than the sector count in its header: " + absoluteFirmwareFilename;
            ZalmetroLog.WriteLine(s);
            throw new System.IO.InvalidDataException(s);
          }
          Array.Clear(data, 3 + got, 0x80 - got);
          data[0] = (byte)0x80;
          data[2] = (byte)(hexsector >> 8);
          data[1] = (byte)(hexsector & 0xFF);
          hexsector++;

          // Each list entry gets its own copy because data is reused for the next sector.
          byte[] buffer = new byte[data.Length]; //eig. nicht notwendig
          Buffer.BlockCopy(data, 0, buffer, 0, data.Length); //eig. nicht notwendig

          instructionDataCollector.AddLast(buffer);
        }

        fs.Close();
        if (appendRebootBlock)
        {
          byte[] lastbuffer = new byte[1];
          instructionDataCollector.AddLast(lastbuffer);
        }

      return instructionDataCollector;
    }
  }
}
