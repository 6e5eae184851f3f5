/*
 * Converts between primitive values (booleans, integers, strings, points, sizes and colors) and
 * their byte form for a command stream. Each reader takes the buffer and a ref index, reads at
 * that index and moves the index past what it consumed, so successive calls walk one buffer field
 * by field. Each writer returns a new array. Multi-byte integers are little-endian, except for the
 * two-byte reader.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Drawing;

namespace GALVONIA.Hermes.Basic
{
    internal class FromToBytes
    {
        public static byte BooleanToByte(bool b)
        {
            return (byte)(b ? 1 : 0 );
        }

        /// <summary>
        /// Any nonzero byte reads as true, while BooleanToByte only ever writes 1 or 0.
        /// </summary>
        public static bool BytesToBoolean(byte[] command, ref int ind)
        {
            return 0 < command[ind++];
        }

        /// <summary>
        /// Little-endian: bytes FE FF give 0xFFFE, which the Int16 cast turns into -2 in the
        /// default unchecked context.
        /// </summary>
        public static Int16 BytesToInt16(byte[] command, ref int ind)
        {
            return (Int16)(command[ind++] + (command[ind++] << 8));
        }

        /// <summary>
        /// The length prefix is a single byte, so it covers 0 to 255 UTF-8 bytes. This matches what
        /// StringToBytes writes.
        /// </summary>
        public static string BytesToString(byte[] command, ref int ind)
        {
            string res = string.Empty;
            Int16 len = command[ind++];
            res = System.Text.UTF8Encoding.UTF8.GetString(command, ind, len);
            ind += len;

            return res;
        }

        /// <summary>
        /// Scans forward to the first zero byte and decodes everything before it. The index is then
        /// moved one past the terminator. If no zero byte follows, the scan runs off the end of the
        /// array and throws IndexOutOfRangeException.
        /// </summary>
        public static string BytesToStringTableText(byte[] command, ref int ind)
        {
            string res = string.Empty;
            Int16 len = 0;

            while (command[ind + len] != 0)
                len++;

            res = System.Text.UTF8Encoding.UTF8.GetString(command, ind, len);
            ind += (len + 1);

            return res;
        }

        /// <summary>
        /// Little-endian: bytes 78 56 34 12 give 0x12345678. A top byte of 0x80 or more makes the
        /// result negative.
        /// </summary>
        public static Int32 BytesToInt32(byte[] command, ref int ind)
        {
            int res = command[ind++];
            res += (command[ind++] << 8);
            res += (command[ind++] << 16);
            res += (command[ind++] << 24);

            return res;
        }

        /// <summary>
        /// Treats the first byte as the high byte: bytes 01 02 give 0x0102 = 258.
        /// </summary>
        public static Int32 Bytes2ToInt32(byte[] command, ref int ind)
        {
            int res = (command[ind++] << 8);
            res += (command[ind++] << 0);

            return res;
        }

        /// <summary>
        /// Consumes eight bytes, X first and then Y, each read by BytesToInt32.
        /// </summary>
        public static Point BytesToLocation(byte[] commands, ref int ind)
        {
            Point loc = Point.Empty;
            loc.X = BytesToInt32(commands, ref ind);
            loc.Y = BytesToInt32(commands, ref ind);

            return loc;
        }

        public static Size BytesToSize(byte[] commands, ref int ind)
        {
            Size s = Size.Empty;

            s.Width = BytesToInt32(commands, ref ind);
            s.Height = BytesToInt32(commands, ref ind);

            return s;
        }

        /// <summary>
        /// Low byte first: -2 gives FE FF, because the promoted int keeps the sign bits and the
        /// mask keeps only bits 8 to 15.
        /// </summary>
        public static byte[] Int16ToBytes(Int16 v)
        {
            return new byte[] { 
                (byte)((v & 0x00FF)),
                (byte)((v & 0xFF00) >> 8)
            };
        }

        /// <summary>
        /// Low byte first: 0x12345678 gives 78 56 34 12. The long mask on the top byte keeps the
        /// shifted value within 0 to 255 for negative inputs.
        /// </summary>
        public static byte[] Int32ToBytes(Int32 v)
        {
            byte[] res = new byte[] { 
                (byte)((v & 0x000000FF) >> 0),
                (byte)((v & 0x0000FF00) >> 8),
                (byte)((v & 0x00FF0000) >> 16),
                (byte)((v & 0xFF000000L) >> 24)
            };

            return res;
        }

        /// <summary>
        /// Only values above 65535 are rejected. Any other value is cut to its low two bytes, low
        /// byte first.
        /// </summary>
        public static byte[] Int32To2Bytes(Int32 v)
        {
            if (v > UInt16.MaxValue)
                throw new ArgumentOutOfRangeException("Value is too big for 2 bytes!");

            return new byte[] { 
                (byte)((v & 0x000000FF) >> 0),
                (byte)((v & 0x0000FF00) >> 8)
            };
        }

        /// <summary>
        /// ToArgb packs alpha in the top byte, so the bytes come out as blue, green, red, alpha.
        /// </summary>
        public static byte[] ColorToBytes(Color c)
        {
            return Int32ToBytes(c.ToArgb());
        }

        public static Color BytesToColor(byte[] value, ref int ind)
        {
            Color c = Color.FromArgb(BytesToInt32(value, ref ind));

            return c;
        }

        /// <summary>
        /// Writes a one-byte length followed by the UTF-8 bytes. Text longer than 255 encoded bytes
        /// throws, because the prefix could not hold the length.
        /// </summary>
        public static byte[] StringToBytes(string text)
        {
            List<byte> resBytes = new List<byte>();

            byte[] bytText = UTF8Encoding.UTF8.GetBytes(text);

            if (bytText.Length > 255)
            {
                ArgumentException aex = new ArgumentException("StringToBytes: Length of bytes for text <" + text + "> exceeds Int16!", "text");
                throw aex;
            }

            resBytes.Add((byte)bytText.Length);
            resBytes.AddRange(bytText);

            return resBytes.ToArray();
        }

        /// <summary>
        /// Writes the UTF-8 bytes followed by a zero terminator, with no length limit;
        /// BytesToStringTableText reads this format back.
        /// </summary>
        public static byte[] StringTableTextToBytes(string text)
        {
            List<byte> resBytes = new List<byte>();

            resBytes.AddRange(UTF8Encoding.UTF8.GetBytes(text));
            resBytes.Add(0);

            return resBytes.ToArray();
        }
    }

}
