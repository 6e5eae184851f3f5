/*
 * Filters a string down to hexadecimal digits in upper case, dropping every other character and
 * not only whitespace.
 */
using System;
using System.Windows.Forms;
using GALVONIA.WelraNor;
using GALVONIA.WelraNor.OMCmdSequences.Classic;

namespace LANSAVAN.Customers.Galvonia.Helpers
{
    class Functions
    {
        public static string removeAllWhitespace(string dirtyString)
        {
            string newstring = "";
            dirtyString.Trim();

            for (int i = 0; i < dirtyString.Length; i++)
            {
                string goodChars = "ABCDEF0123456789";
                // Case-insensitive check against the hex digits, so " 1a-2B " yields "1A2B".
                if (goodChars.IndexOf(dirtyString.Substring(i, 1).ToUpper()) >= 0)
                {
                    newstring += (dirtyString.Substring(i, 1).ToUpper());
                }
            }
            return newstring;

        }
    }
}
