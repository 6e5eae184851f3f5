using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;

namespace KassePelrivexGalvonia
{
    /// <summary>
    /// File exchange with the till (kassa) of a workstation, in its folder
    /// clsVariablen.GetPathOfWS(ws); all files are text in code page 1252.
    /// OM->PC: every answer is a file OMPC&lt;number&gt;.txt (numbers ascending) holding one line,
    /// "value" or "key|value", or the key on the first line and one line per list entry.
    /// PC->OM: the till writes one request at a time as PCOM.txt; first line
    /// "method|state|Daten|Daten2|MSGBoxDaten|MsgBoxMode" (Daten2 may hold '|': it runs up to the
    /// last two fields), then the lines of OMList. While the
    /// bridge works on it, it is kept as PCOM.sav.
    /// ARTIKEL.txt: the till's article list, one article a line
    /// "WG|WGKurz|WGLang|Nr|Text|Typ|U|Beilagekarte|Gruppe".
    /// MENUKARTE.txt: the menu card, one touch a line "code|article number".
    /// </summary>
    internal static class GalvoniaFilePCOM
    {
        private static readonly Encoding FileEncoding = Encoding.GetEncoding(1252);
        private static long answerNumber = DateTime.Now.Ticks;

        /// <summary>The article list read by ReadGalvoniaArtikelFile.</summary>
        public static List<string> List = new List<string>();

        /// <summary>How long ReadGalvoniaArtikelFile waits for the till to take the answers.</summary>
        private const int WaitForKasseMs = 5000;

        public static void WriteGalvoniaFile(string data, string ws)
        {
            WriteAnswer(ws, new List<string> { data });
        }

        public static void WriteGalvoniaFile(string key, string data, string ws)
        {
            WriteAnswer(ws, new List<string> { key + "|" + data });
        }

        public static void WriteGalvoniaFile(string key, List<string> lines, string ws)
        {
            List<string> all = new List<string> { key };
            all.AddRange(lines);
            WriteAnswer(ws, all);
        }

        private static void WriteAnswer(string ws, List<string> lines)
        {
            try
            {
                string dir = clsVariablen.GetPathOfWS(ws);
                Directory.CreateDirectory(dir);
                string name = dir + "OMPC" + Interlocked.Increment(ref answerNumber) + ".txt";
                File.WriteAllLines(name + ".tmp", lines.ToArray(), FileEncoding);
                File.Move(name + ".tmp", name);
                WriteLog.WriteLogFile(ws + " OM->PC " + string.Join(" / ", lines.ToArray()));
            }
            catch (Exception e)
            {
                WriteLog.OnLogFileEvent(new object(), new LogFileArgs(e, "WriteGalvoniaFile", e.Message, "GalvoniaFilePCOM"));
            }
        }

        /// <summary>
        /// Waits until the till has taken the answers written so far (at most WaitForKasseMs), then
        /// reads its article list into List. False when the till did not answer or has no list.
        /// </summary>
        public static bool ReadGalvoniaArtikelFile(string ws)
        {
            string dir = clsVariablen.GetPathOfWS(ws);
            DateTime end = DateTime.Now.AddMilliseconds(WaitForKasseMs);
            while (Directory.Exists(dir) && Directory.GetFiles(dir, "OMPC*.txt").Length > 0)
            {
                if (DateTime.Now > end) return false;
                Thread.Sleep(50);
            }
            List<string> lines = ReadLines(dir + "ARTIKEL.txt");
            if (lines == null) return false;
            List = lines;
            return true;
        }

        /// <summary>
        /// After the macros are loaded: reads the till's article list and loads the product
        /// groups and their article lists to the terminal.
        /// </summary>
        public static void ReadGalvoniaArtikelFileMenuCardMACRO(string ws, GalvoniaDevice OD)
        {
            List<string> lines = ReadLines(clsVariablen.GetPathOfWS(ws) + "ARTIKEL.txt");
            if (lines == null) return;
            OD.OMDaten.OMList = lines;
            clsHelpFunc ch = new clsHelpFunc(OD);
            ch.LadeArtikelToOM();
            ch.LoadWarengruppen();
        }

        /// <summary>The menu card: touch code -> article number.</summary>
        public static Hashtable ReadGalvoniaArtikelFileMenuCard(string ws)
        {
            Hashtable hash = new Hashtable();
            List<string> lines = ReadLines(clsVariablen.GetPathOfWS(ws) + "MENUKARTE.txt");
            if (lines == null) return hash;
            foreach (string line in lines)
            {
                string[] s = line.Split('|');
                if (s.Length > 1 && !hash.Contains(s[0].Trim())) hash.Add(s[0].Trim(), s[1].Trim());
            }
            return hash;
        }

        /// <summary>Deletes the answers the till has not taken.</summary>
        public static void DeleteOMPCFile(string ws)
        {
            string dir = clsVariablen.GetPathOfWS(ws);
            if (!Directory.Exists(dir)) return;
            foreach (string file in Directory.GetFiles(dir, "OMPC*.txt")) File.Delete(file);
        }

        /// <summary>Hands the request the bridge was working on back as PCOM.txt.</summary>
        public static void CopyGalvoniaSaveFileToOriginal(string ws)
        {
            string dir = clsVariablen.GetPathOfWS(ws);
            if (File.Exists(dir + "PCOM.sav") && !File.Exists(dir + "PCOM.txt")) File.Move(dir + "PCOM.sav", dir + "PCOM.txt");
        }

        /// <summary>The till's next request (first line, then the list), kept as PCOM.sav; null when there is none.</summary>
        public static List<string> ReadGalvoniaRequest(string ws)
        {
            string dir = clsVariablen.GetPathOfWS(ws);
            if (!File.Exists(dir + "PCOM.txt")) return null;
            if (File.Exists(dir + "PCOM.sav")) File.Delete(dir + "PCOM.sav");
            File.Move(dir + "PCOM.txt", dir + "PCOM.sav");
            List<string> lines = ReadLines(dir + "PCOM.sav");
            WriteLog.WriteLogFile(ws + " PC->OM " + string.Join(" / ", lines.ToArray()));
            return lines;
        }

        /// <summary>The request is done: its saved copy goes.</summary>
        public static void DeleteGalvoniaSaveFile(string ws)
        {
            File.Delete(clsVariablen.GetPathOfWS(ws) + "PCOM.sav");
        }

        private static List<string> ReadLines(string file)
        {
            if (!File.Exists(file)) return null;
            return new List<string>(File.ReadAllLines(file, FileEncoding));
        }
    }
}
