/*
 * Formats bytes as text, each byte as a space plus two uppercase hex digits, so the result starts
 * with a space.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace GALVONIA.WelraNor.Serialization
{
    class Helper
    {

    #region Public

        /// <summary>
        /// Convert a Bytearray to a Hex-formated string
        /// </summary>
        public static string Bytes2HexString(IList<byte> data)
        {
            StringBuilder result = new StringBuilder(data.Count * 3);
            for (int i = 0; i < data.Count; i++)
            {
                StringBuilder hexString = new StringBuilder(4);
                hexString.Append(' ');
                hexString.Append(data[i].ToString("X"));
                // ToString("X") gives one digit below 16, so " A" has length 2 and gets a '0'
                // after the space: 0x0A becomes " 0A", 0xFF stays " FF".
                if (hexString.Length == 2)
                    hexString.Insert(1, '0');
                result.Append(hexString.ToString());
            }

            return result.ToString();
        }
    
    #endregion
    }
}
