/*
 * Produces the same flash-block list as Omb2Update: an erase block, one 131-byte block per sector,
 * then an optional zero byte. Here the start sector, sector count and target sector are three
 * little-endian words in six bytes at file offset 1190. The erase block is {0x80, 0x54, 0xAA}.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace AlroVo
{
  class Omb3Update
  {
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
      
      // The info is read at fixed offset 1190, and the returned stream is left open just after
      // those six bytes for the caller to close.
      ret.Seek(1190, SeekOrigin.Begin);


      byte[] buffer = new byte[16];
      if (ret.Read(buffer, 0, 6) != 6)
      {
        string s = "Could not read the 6 info bytes at address 1190 of firmware-file: " + path;
        ZalmetroLog.WriteLine(s);
        throw new System.IO.InvalidDataException(s);
      }

      // Bytes 0–1 hold the start sector, 2–3 the sector count and 4–5 the target sector; for
      // example, 40 00 20 00 40 00 gives 64, 32 and 64.
      startsector = (buffer[1] << 8 | buffer[0]);
      sectorlength = (buffer[3] << 8 | buffer[2]);
      targetsector = (buffer[5] << 8 | buffer[4]);


      return ret;
    }

    public static System.Collections.Generic.LinkedList<byte[]> getWriteFlashTelegrams(string absoluteFirmwareFilename, bool appendRebootBlock)
    {
      LinkedList<byte[]> instructionDataCollector = new LinkedList<byte[]>();


      int startSector;
      int sectorLength;
      int targetSector;
      FileStream fs = GetHeaderData(absoluteFirmwareFilename, out startSector, out sectorLength, out targetSector);
      byte[] erase = new byte[] { 0x80, 0x54, 0xAA };
      instructionDataCollector.AddLast(erase);


      int hexsector = targetSector;
      byte[] data = new byte[0x80 + 3];
      long src = startSector * 0x80;
      fs.Seek(src, SeekOrigin.Begin);
      for (int i = 0; i < sectorLength; i++)
      {
        // Reads until the sector's 128 bytes are in or the file ends, because Read may return
        // fewer bytes than asked.
        int read = 0;
        while (read < 0x80)
        {
          int n = fs.Read(data, 3 + read, 0x80 - read);
          if (n == 0)
            break;
          read += n;
        }
        // A sector with no bytes left means the file ends before the header's sector count; the
        // message names the sector index, such as "Sector 5 of 8".
        if (read == 0)
        {
          fs.Close();
          string s = "Sector " + i + " of " + sectorLength + " lies beyond the end of firmware-file: " + absoluteFirmwareFilename;
          ZalmetroLog.WriteLine(s);
          throw new System.IO.InvalidDataException(s);
        }
        // a short last sector is filled up with zeros, not with the previous sector's tail
        Array.Clear(data, 3 + read, 0x80 - read);
        data[0] = (byte)0x80;
        data[2] = (byte)(hexsector >> 8);
        data[1] = (byte)(hexsector & 0xFF);
        hexsector++;

        // Copied because data is reused for every sector.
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
