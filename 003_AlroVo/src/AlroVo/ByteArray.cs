/*
 * Small helpers for byte arrays: appending zeroed space, and writing arrays to ZalmetroLog as hex
 * text, either one array or each entry of a list labelled with its index.
 */
using System;
using System.Collections.Generic;
using System.Text;
using AlroVo;

namespace AlroVo
{
    class ByteArray
    {
        public static void debug(String text, Byte[] data)
        {
            ZalmetroLog.WriteLine(getDebugStringFromByteArray(text,data));
        }
        /// <summary>
        /// Each byte is written in uppercase hex without padding, followed by '|', so {0x0A, 0x10}
        /// appends "A|10|" after text.
        /// </summary>
        public static String getDebugStringFromByteArray(String text, Byte[] data)
        {
            StringBuilder sb = new StringBuilder(text);
            for (int i = 0; i < data.Length; i++)
                sb.Append(data[i].ToString("X") + "|");
            return sb.ToString();
        }

        /// <summary>
        /// Returns a new, longer array whose last size bytes are zero; the input array is left
        /// unchanged.
        /// </summary>
        public static byte[] enlarge(byte[] buffer, int size)
        {
            byte[] b = new Byte[buffer.Length + size];
            Buffer.BlockCopy(buffer, 0, b, 0, buffer.Length);
            return b;
        }

        /// <summary>
        /// Copies the linked list into a List for indexed access. Each entry is labelled with its
        /// index in hex, so entry 10 gets "A|".
        /// </summary>
        public static void DebugFromLinkedList(String text, LinkedList<byte[]> list)
        {
            ZalmetroLog.WriteLine(text);
            List<byte[]> entries = new List<byte[]>(list);
            for (int i = 0; i < list.Count; i++)
                debug(i.ToString("X") + "|", entries[i]);
        }

        public static void DebugFromList(String text, List<byte[]> list)
        {
            ZalmetroLog.WriteLine(text);
            List<byte[]> entries = new List<byte[]>(list);
            for (int i = 0; i < list.Count; i++)
                debug(i.ToString("X") + "|", entries[i]);
        }

    }
}
