/*
 * Reads two bytes as a little-endian word: 0x34 then 0x12 gives 0x1234.
 */
using System.Collections.Generic;

namespace AlroVo
{
    internal class OmanUtilities
    {
        public int GetWord(IList<byte> data, int index)
        {
            return data[index] + (data[index + 1] << 8);
        }

    }
}
