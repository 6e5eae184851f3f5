/*
 * Two-byte checksums for telegrams, each returned low byte first: an inverted 16-bit byte sum and
 * a bitwise CRC-16. A helper that swaps byte pairs sits alongside them.
 */
using System;

namespace AlroVo
{
    class Checksum
    {
        public static byte[] invGalvoniaTele16(byte[] data)
        {
            int checksum = 0;
            for (int i = 0; i < data.Length; i++)
            {
                checksum += data[i];
            }
            // XOR with 0xffff inverts the low 16 bits, and only those two bytes are kept. For
            // example, {0x01, 0x02} sums to 3, which becomes 0xFFFC and is returned as {0xFC,
            // 0xFF}.
            checksum = checksum ^ 0xffff;
            byte[] buffer = new byte[2];
            buffer[0]= (byte)(checksum);
            buffer[1]=(byte)(checksum >> 8);
            return buffer;
        }
        /// <summary>
        /// Swaps bytes 0/1, 2/3, 4/5 and 6/7. The input needs at least eight bytes, and any later
        /// positions in the result stay zero.
        /// </summary>
        public static byte[] swap(byte[] data2)
        {
            byte[] data = new byte[data2.Length];
            data[1] = data2[0];
            data[0] = data2[1];
            data[3] = data2[2];
            data[2] = data2[3];
            data[5] = data2[4];
            data[4] = data2[5];
            data[7] = data2[6];
            data[6] = data2[7];
            return data;
        }
        /// <summary>
        /// Feeds each byte through the bitwise step below, starting from crcStartingValue; only the
        /// low 16 bits of the final sum are returned.
        /// </summary>
        public static byte[] crc(byte[] data, UInt32 crcStartingValue)
        {
            UInt32 crcSum = crcStartingValue;
            for (int j = 0; j < data.Length; j++)
            {
                crcSum = Checksum.crc(data[j], crcSum);
            }
            byte[] crc = new byte[2];
            crc[0] = (byte)(crcSum & 0x000000ff);
            crc[1] = (byte)((crcSum >> 8) & 0x000000ff);
            return crc;
        }
        /// <summary>
        /// calculates byte after byte
        /// </summary>
        private static UInt32 crc(UInt32 x, UInt32 crc_sum)
        {
            // Processes the byte least significant bit first. When the current bit differs from
            // the low bit of the sum, the shifted sum is XORed with 0x8408, the bit-reversed form
            // of the CCITT polynomial 0x1021.
            UInt32 sum = crc_sum;
            for (int i = 0; i < 8; i++, x >>= 1)
            {
                UInt32 a = x ^ sum;
                sum >>= 1;
                if ((a & 1) != 0)
                    sum ^= 0x8408;
            }
            return sum;
        }
    }
}
