/*
 * Builds paths under the user's Documents folder in Galvonia\SystemCenter, creating that folder on
 * each read of SystemCenterInMyDocuments, and joins argument arrays into one string.
 */
using System;
using System.IO;
using System.Text;

namespace AlroVo
{
    internal class Support
    {
        public static String SystemCenterInMyDocuments
        {
            get
            {
                string exePath = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Galvonia"), "SystemCenter");
                if (!Directory.Exists(exePath))
                    Directory.CreateDirectory(exePath);
                return exePath;
            }
        }


        public static string RangelogFile
        {
            get { return Path.Combine(SystemCenterInMyDocuments, "rangelog.txt"); }
        }


        /// <summary>
        /// Combines strings within a string array to one sigle string 
        /// </summary>
        public static string ArgsString(string[] args)
        {
            StringBuilder text = new StringBuilder();
            // Every argument, the last one included, is followed by a space, so {"a", "b"} gives
            // "a b " and an empty array gives an empty string.
            foreach (string s in args)
                text.Append(s + " ");
            return text.ToString();
        }
    }
}
