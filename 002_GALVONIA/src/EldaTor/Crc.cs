/*
 * Computes a two-byte checksum over a byte array whose first eight bytes are swapped in pairs,
 * folding each byte in bit by bit with a shift-and-xor loop.
 */
namespace EldaTor
{
    internal class Crc
    {
        /// <summary>
        /// The input needs at least eight bytes. Positions beyond index 7 are left zero rather than
        /// copied, and the result holds the high byte first.
        /// </summary>
        public static byte[] crc(byte[] data2)
        {
            byte[] daten = new byte[data2.Length];
            daten[1] = data2[0];
            daten[0] = data2[1];
            daten[3] = data2[2];
            daten[2] = data2[3];
            daten[5] = data2[4];
            daten[4] = data2[5];
            daten[7] = data2[6];
            daten[6] = data2[7];
            uint crc_sum = 1;

            for (int i = 0; i < daten.Length; i++)
            {
                /* Die einzelnen Daten nacheinander verrechnen */
                crc_sum = crc((uint) daten[i], crc_sum);
            }
            byte[] crc2 = new byte[2];
            crc2[1] = (byte) (crc_sum & 0xFF);
            crc2[0] = (byte) ((crc_sum >> 8) & 0xFF);
            return crc2;
        }



        /// <summary>
        /// Takes the eight low bits of x, least significant first, and xors in the constant
        /// whenever the outgoing bit differs.
        /// </summary>
        public static uint crc(uint x, uint crc_sum)
        {
            uint checks = crc_sum;
            for (int i = 0; i < 8; i++, x >>= 1)
            {
                uint hilf = (x^checks);
                checks >>= 1;
                if (((hilf) & 0x1) != 0)
                {
                    checks ^= 0x8408;
                }
            }
            return checks;
        }
    }
}
