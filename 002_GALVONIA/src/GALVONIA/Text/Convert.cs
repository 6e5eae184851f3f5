using System;
using System.Text;
using System.IO;

namespace GALVONIA.Text
{
/// <summary>
/// Conversion helpers for streams and byte arrays.
/// </summary>
internal class Convert
{
    /// <summary>
    /// converts the specified MemoryStream into text using the UTF8 encoding
    /// </summary>
    /// <param name="memStream"></param>
    /// <returns></returns>
    public static string ToText(MemoryStream memStream)
    {
        // Shorthand for the overload below with UTF-8.
        return ToText(memStream, Encoding.UTF8);
    }

    /// <summary>
    /// converts the specified MemoryStream into text using the specified encoding
    /// </summary>
    /// <param name="memStream"></param>
    /// <param name="enc"></param>
    /// <returns></returns>
    public static string ToText(MemoryStream memStream, Encoding enc)
    {
        // The whole stream is read from its start, whatever its current Position.
        byte[] data = new byte[memStream.Length];
        memStream.Position = 0;
        memStream.Read(data, 0, (int) memStream.Length);

        return enc.GetString(data, 0, data.Length);
    }

    /// <summary>
    /// converts the specified MemoryStream into it's ascii hex-representation
    /// </summary>
    /// <param name="memStream"></param>
    /// <returns></returns>
    public static string ToAsciiHex(MemoryStream memStream)
    {
        // Three characters per byte: two hex digits and a separating space.
        StringBuilder s = new StringBuilder((int) memStream.Length*3);
        // Set after the first byte, so a space goes before every byte except the first.
        bool first = false;
        memStream.Position = 0;

        while (true)
        {
            int value = memStream.ReadByte();
            if (value > -1)
            {
                if (first)
                    s.Append(' ');
                else
                    first = true;

                // A single hex digit is padded, so the bytes 0x0A and 0xFF give "0A FF".
                string hex = value.ToString("X");
                if (hex.Length < 2) s.Append('0');
                s.Append(hex);
            }
            else
                break;
        }

        return s.ToString();
    }

    /// <summary>
    /// converts the specified byte[]-array into it's ascii hex-representation
    /// </summary>
    /// <param name="data"></param>
    /// <returns></returns>
    public static string ToAsciiHex(byte[] data)
    {
        // Each byte is written as two digits plus a space; the trailing space is cut off at the
        // end.
        StringBuilder s = new StringBuilder(data.Length*3);
        foreach (byte b in data)
        {
            s.Append(b.ToString("X2"));
            s.Append(" ");
        }

        // Empty input returns string.Empty and avoids a ToString call with length -1.
        if (s.Length == 0)
            return string.Empty;

        // Drops the last space, so { 0x01, 0xAB } gives "01 AB".
        return s.ToString(0, s.Length - 1);
    }
}
}
