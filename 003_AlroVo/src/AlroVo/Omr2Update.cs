/*
 * Turns a headerless firmware file into flash-write blocks. It emits a three-byte erase block,
 * then the whole file from offset 0 in 128-byte pieces addressed from sector 192 upward, then a
 * one-byte closing block.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace AlroVo
{
  class Omr2Update
  {
    public static System.Collections.Generic.LinkedList<byte[]> getWriteFlashTelegrams(string absoluteFirmwareFilename, bool appendRebootBlock)
    {
      LinkedList<byte[]> instructionDataCollector = new LinkedList<byte[]>();

      if (!File.Exists(absoluteFirmwareFilename))
      {
        string s = "File does not exist: " + absoluteFirmwareFilename;
        ZalmetroLog.WriteLine(s);
          throw new ArgumentException(s, "absoluteFirmwareFilename");
      }

      int hexsector = 192;
      byte[] erase = new byte[] { 0x80, 0xAA, 0x56 };
      instructionDataCollector.AddLast(erase);

      byte[] data = new byte[0x80 + 3];
      FileStream fs = File.OpenRead(absoluteFirmwareFilename);
      int count = 0x80;
      int read;
      // One Read per block. The loop ends when Read returns 0, or after a block shorter than 128
      // bytes, which is still added. A 300-byte file yields blocks for sectors 192, 193 and 194,
      // the last carrying 44 file bytes.
      while ((read = fs.Read(data,3,count)) != 0)
      {
        data[0] = (byte)0x80;
        data[2] = (byte)(hexsector >> 8);
        data[1] = (byte)(hexsector & 0xFF);

        byte[] buffer = new byte[data.Length]; //eig. nicht notwendig
        Buffer.BlockCopy(data, 0, buffer, 0, data.Length); //eig. nicht notwendig
        
        instructionDataCollector.AddLast(buffer);
        if (read < count)
        {
          break;
        }
        hexsector++;
      }
      fs.Close();
      // A closing block is always added: a zero byte when appendRebootBlock is set, otherwise
      // 0x81.
      if (appendRebootBlock)
      {
        byte[] lastbuffer = new byte[1];
        instructionDataCollector.AddLast(lastbuffer);
      }
      else
      {
        byte[] lastbuffer = new byte[1];
        lastbuffer[0] = 0x81;
        instructionDataCollector.AddLast(lastbuffer);
      }
      return instructionDataCollector;
    }
  }
}
