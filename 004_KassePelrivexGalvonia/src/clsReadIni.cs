using System;
using System.Collections;
using System.IO;

namespace KassePelrivexGalvonia
{
    /// <summary>
    /// Reads the bridge's INI file: "[section]" lines, "key=value" lines, ";" comments.
    /// Section [OM] maps each terminal serial to its workstation ("1001=1").
    /// </summary>
    internal class clsReadIni
    {
        private Hashtable sections = new Hashtable();

        /// <summary>Terminal serial (int) -> workstation (string); null for an unknown serial.</summary>
        public Hashtable HashOMWS = new Hashtable();

        public clsReadIni(string file)
        {
            Hashtable section = null;
            foreach (string raw in File.ReadAllLines(file, System.Text.Encoding.GetEncoding(1252)))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith(";")) continue;
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = new Hashtable(StringComparer.OrdinalIgnoreCase);
                    sections[line.Substring(1, line.Length - 2).Trim().ToUpperInvariant()] = section;
                    continue;
                }
                int eq = line.IndexOf('=');
                if (section == null || eq < 0) continue;
                section[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
            foreach (DictionaryEntry e in GetSection("OM"))
            {
                int serial;
                if (int.TryParse((string)e.Key, out serial)) HashOMWS[serial] = (string)e.Value;
            }
        }

        /// <summary>The keys and values of a section (empty when it is missing).</summary>
        public Hashtable GetSection(string name)
        {
            return (Hashtable)sections[name.ToUpperInvariant()] ?? new Hashtable();
        }

        public string GetValue(string section, string key, string defaultValue)
        {
            return (string)GetSection(section)[key] ?? defaultValue;
        }

        public bool GetBool(string section, string key)
        {
            string v = GetValue(section, key, "0");
            return v == "1" || v.Equals("true", StringComparison.OrdinalIgnoreCase);
        }
    }
}
