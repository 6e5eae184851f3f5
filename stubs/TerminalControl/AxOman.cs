// Stand-in for the terminal ActiveX control that sits on frmOM as axOman. It drives no radio: every
// call is written, per terminal serial, as a readable line to a log (env OMAN_LOG, default
// oman-calls.log), and the terminals' events are raised from a plain text channel: lines sent to
// 127.0.0.1:<OMAN_PORT> (listened on only when OMAN_PORT is set) or handed to Feed.
// Channel lines ("s" = terminal serial):
//   ON s [MACRO]            power on; reports the checksums of what the terminal holds
//   OFF s                   power off
//   KEY s code [touchtype]  key or touch button (touchtype: number or TOUCH_TYPES name)
//   INPUT s [text]          getstring/numpad closed with its text (empty = cancelled)
//   LIST s name index code [menge]  list entry picked (code 0 pick, 98 closed, 99 cancel)
//   MENU s daten [daten2]   menu-card touch
//   CARD s type number      card read (LEGIC, ISO, OC); while a numpad that takes a card is open
//                           (GetNumber with flag 64, the login's "Nummer/Karte"), the card's number
//                           closes it as its entry
//   INFO s c1 c2 c3         info reply (sent by the terminal itself after GetInfo)
//   FAX s file              signature / handwriting image (a bitmap file)
// The terminal's memory is kept as three checksums over what was recorded into it: macros
// (opendevice(s, 44) ... closedevice), the list files its menus reach (from a touch button recorded in a
// macro, through the links "text\x03\x04LIST\r" of the lists; a list written again replaces its old
// content; lists only shown once by the bridge, e.g. BLTI or BDXX, are not counted) and the menu card.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace AxEldaTor
{
    public class OmanEventArgs : EventArgs
    {
        public int Serial;
        public int KeyCode;
        public EldaTor.TOUCH_TYPES TouchType;
        public string Text = string.Empty;
        public string Text2 = string.Empty;
        public string ListName = string.Empty;
        public int Index;
        public int Menge;
        public bool Macro;
        public int Checksumme1, Checksumme2, Checksumme3;
    }

    public class AxOman : Control
    {
        public event EventHandler<OmanEventArgs> PowerOnEvent, PowerOffEvent, KeyEvent, InputEvent,
            ListEvent, MenuCardEvent, CardEvent, InfoEvent, FaxEvent;

        static readonly Encoding Ansi = Encoding.GetEncoding(1252);
        static readonly Encoding Oem = Encoding.GetEncoding(850);
        readonly Dictionary<int, List<string>> calls = new Dictionary<int, List<string>>();
        readonly Dictionary<int, Terminal> memory = new Dictionary<int, Terminal>();
        readonly HashSet<int> cardPad = new HashSet<int>();
        const int NumpadTakesCard = 64;
        readonly string logFile = Environment.GetEnvironmentVariable("OMAN_LOG") ?? "oman-calls.log";
        int current, deviceId;
        int macro;
        string listOpen;
        bool listening;

        /// <summary>The calls logged for one terminal, oldest first.</summary>
        public List<string> Calls(int serial)
        {
            lock (calls)
            {
                if (!calls.ContainsKey(serial)) calls[serial] = new List<string>();
                return calls[serial];
            }
        }

        /// <summary>What a terminal holds: checksums of its macros and menu card, its list files by name,
        /// the lists its recorded touch buttons open and the macros that open a numpad taking a card.</summary>
        class Terminal
        {
            public int Macros, MenuCard;
            public Dictionary<string, string> Lists = new Dictionary<string, string>();
            public List<string> Roots = new List<string>();
            public HashSet<int> CardMacros = new HashSet<int>();
        }

        Terminal Memory(int serial)
        {
            if (!memory.ContainsKey(serial)) memory[serial] = new Terminal();
            return memory[serial];
        }

        /// <summary>The checksum of the list files reached from the touch buttons recorded in macros.</summary>
        int ListSum(Terminal m)
        {
            int sum = 0;
            HashSet<string> seen = new HashSet<string>();
            Queue<string> todo = new Queue<string>(m.Roots);
            while (todo.Count > 0)
            {
                string name = todo.Dequeue(), text;
                if (!seen.Add(name) || !m.Lists.TryGetValue(name, out text)) continue;
                foreach (char c in name + text) sum = unchecked(sum * 31 + c);
                foreach (System.Text.RegularExpressions.Match link in System.Text.RegularExpressions.Regex.Matches(text, "\x03\x04([^\r]*)\r"))
                    todo.Enqueue(link.Groups[1].Value);
            }
            return sum;
        }

        void Log(string name, params object[] args)
        {
            StringBuilder sb = new StringBuilder(name).Append('(');
            for (int i = 0; i < args.Length; i++)
            {
                if (i > 0) sb.Append(", ");
                if (args[i] is string) sb.Append('"').Append(Readable((string)args[i])).Append('"');
                else sb.Append(args[i]);
            }
            string line = sb.Append(')').ToString();
            Calls(current).Add(line);
            lock (calls) File.AppendAllText(logFile, DateTime.Now.ToString("HH:mm:ss.fff") + " " + current + " " + line + Environment.NewLine);
        }

        static string Readable(string s)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in s) sb.Append(c < ' ' || c > '~' ? string.Format("\\x{0:X2}", (int)c) : c.ToString());
            return sb.ToString();
        }

        // Adds the text sent to the terminal to the macro being recorded (its first character is the
        // macro's number) or to the list file being written.
        void Store(string text)
        {
            if (current == 0) return;
            Terminal m = Memory(current);
            if (deviceId == 44)
            {
                if (macro == 0 && text.Length > 0) macro = text[0];
                foreach (char c in text) m.Macros = unchecked(m.Macros * 31 + c);
            }
            else if (listOpen != null) m.Lists[listOpen] += text;
        }

        #region device
        public void opendevice(int serial, int devId) { current = serial; deviceId = devId; macro = 0; Log("opendevice", devId); }
        public void closedevice(int serial) { Log("closedevice"); current = 0; deviceId = 0; listOpen = null; }
        public int abortdevice(int serial) { current = serial; Log("abortdevice"); current = 0; return 0; }
        public void Poff(int mode) { Log("Poff", mode); }
        public void RamdiskFormat() { Log("RamdiskFormat"); if (current != 0) memory.Remove(current); }

        public void GetInfo(int mode)
        {
            Log("GetInfo", mode);
            Terminal m = Memory(current);
            string reply = string.Format("INFO {0} {1} {2} {3}", current, m.Macros, ListSum(m), m.MenuCard);
            if (IsHandleCreated) BeginInvoke((MethodInvoker)delegate { Feed(reply); });
        }
        #endregion

        #region text
        public void printoem(string text) { Log("printoem", text); Store(text); }
        public void omprint(string text) { Log("omprint", text); Store(text); }
        public string convertoem(string text) { return Ansi.GetString(Oem.GetBytes(text ?? string.Empty)); }
        public void CLS() { Log("CLS"); }
        public void clrscr() { Log("clrscr"); }
        public void Locate(int col, int row) { Log("Locate", col, row); Store("L" + col + "," + row); }
        public void selectfont(int font) { Log("selectfont", font); }
        public void FontProp(int a, int b, int c) { Log("FontProp", a, b, c); }
        public void inverson() { Log("inverson"); }
        public void inversoff() { Log("inversoff"); }
        public void repeatsequence(int count, string text) { Log("repeatsequence", count, text); Store(text); }
        public void toggleline(int line) { Log("toggleline", line); }
        public void Euro() { Log("Euro"); }
        public void SendSequence(string bytes) { Log("SendSequence", bytes); Store(bytes); }
        #endregion

        #region graphics and windows
        public void graphiclocate(int x, int y) { Log("graphiclocate", x, y); }
        public void GraphicLocateRel(int x, int y) { Log("GraphicLocateRel", x, y); }
        public void poly(int mode, string points) { Log("poly", mode, points); }
        public void rpoly(int mode, string points) { Log("rpoly", mode, points); }
        public void DefWindow(int mode, int x, int y, int w, int h) { Log("DefWindow", mode, x, y, w, h); }
        public void setwindow(int x, int y, int w, int h) { Log("setwindow", x, y, w, h); }
        public void MsgWindow(int mode, object title) { Log("MsgWindow", mode, title); }
        public void MsgBox(int mode, string title, string text) { Log("MsgBox", mode, title, text); }
        public void SysMode(int mode) { Log("SysMode", mode); }
        #endregion

        #region touch and keys
        public void TouchButton(int size, int keyCode, int flags, int checkbox, string listName, string text)
        {
            Log("TouchButton", size, keyCode, flags, checkbox, listName, text);
            Store(keyCode + listName + text);
            if (deviceId == 44 && current != 0 && listName.Length > 0) Memory(current).Roots.Add(listName);
        }
        public void TouchStart(int keyCode, int flags, int a, string list) { Log("TouchStart", keyCode, flags, a, list); Store("T" + keyCode); }
        public void TouchStop() { Log("TouchStop"); }
        public void TouchEnable() { Log("TouchEnable"); }
        public void TouchReset() { Log("TouchReset"); }
        public void resettouch() { Log("resettouch"); }
        public void TouchRect(int code, int x1, int y1, int x2, int y2, int a, int b, string list) { Log("TouchRect", code, x1, y1, x2, y2, a, b, list); }
        public void KeylinkMode(int mode) { Log("KeylinkMode", mode); }
        public void flushkeyboard() { Log("flushkeyboard"); }
        public void initkeyboard(string table) { Log("initkeyboard", table); }
        public void runmacro(int macro)
        {
            Log("runmacro", macro);
            if (current != 0 && Memory(current).CardMacros.Contains(macro)) cardPad.Add(current);
            else cardPad.Remove(current);
        }
        public void Calculator() { Log("Calculator"); }
        #endregion

        #region input
        public void getstring(int x, int y, int len) { Log("getstring", x, y, len); }
        public void getstringmode() { Log("getstringmode"); }
        public void editstring(int x, int y, int len, string preset) { Log("editstring", x, y, len, preset); }
        public void GetNumber(int mode, string title)
        {
            Log("GetNumber", mode, title);
            if ((mode & NumpadTakesCard) == 0 || current == 0) return;
            if (deviceId == 44) Memory(current).CardMacros.Add(macro);
            else cardPad.Add(current);
        }
        public void enablecardreader(int flags) { Log("enablecardreader", flags); }
        public void FaxEnable(int mode) { Log("FaxEnable", mode); }
        public void GetFax(int mode) { Log("GetFax", mode); }
        #endregion

        #region lists, menu card, printer
        public void ListfileOpen(string name) { Log("ListfileOpen", name); listOpen = name; if (current != 0) Memory(current).Lists[name] = string.Empty; }
        public void ListfileClose() { Log("ListfileClose"); listOpen = null; }
        public void SetListType(int a, int b, int c, int d) { Log("SetListType", a, b, c, d); }
        public void SetEntryType(int a, int b, int c, int d) { Log("SetEntryType", a, b, c, d); }
        public void ListfileShow(string name, int a, int b, int c) { Log("ListfileShow", name, a, b, c); }
        public void InitToolbar(string keys) { Log("InitToolbar", keys); MenuCard(keys); }
        public void InitMenuCardPart1(string data) { Log("InitMenuCardPart1", data); MenuCard(data); }
        public void InitMenuCardPart2(string data) { Log("InitMenuCardPart2", data); MenuCard(data); }
        public void printprinter(int handle, string text) { Log("printprinter", handle, text); }

        void MenuCard(string data)
        {
            if (current == 0) return;
            Terminal m = Memory(current);
            foreach (char c in data) m.MenuCard = unchecked(m.MenuCard * 31 + c);
        }
        #endregion

        #region channel
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            int port;
            if (listening || !int.TryParse(Environment.GetEnvironmentVariable("OMAN_PORT"), out port) || port == 0) return;
            listening = true;
            Thread t = new Thread(() => Listen(port)) { IsBackground = true };
            t.Start();
        }

        void Listen(int port)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            while (true)
            {
                using (TcpClient client = listener.AcceptTcpClient())
                using (StreamReader reader = new StreamReader(client.GetStream(), Ansi))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        string l = line;
                        Invoke((MethodInvoker)delegate { Feed(l); });
                    }
                }
            }
        }

        /// <summary>Raises the event that one channel line describes.</summary>
        public void Feed(string line)
        {
            string[] p = line.Trim().Split(new[] { ' ' }, 3);
            if (p.Length < 2) return;
            OmanEventArgs e = new OmanEventArgs { Serial = int.Parse(p[1]) };
            string rest = p.Length > 2 ? p[2] : string.Empty;
            string[] f = rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            File.AppendAllText(logFile, DateTime.Now.ToString("HH:mm:ss.fff") + " " + e.Serial + " <- " + line + Environment.NewLine);
            switch (p[0].ToUpperInvariant())
            {
                case "ON":
                    Terminal m = Memory(e.Serial);
                    e.Checksumme1 = m.Macros; e.Checksumme2 = ListSum(m); e.Checksumme3 = m.MenuCard;
                    e.Macro = rest.Trim().ToUpperInvariant() == "MACRO";
                    Raise(PowerOnEvent, e); break;
                case "OFF": Raise(PowerOffEvent, e); break;
                case "KEY":
                    e.KeyCode = int.Parse(f[0]);
                    if (f.Length > 1) e.TouchType = (EldaTor.TOUCH_TYPES)Enum.Parse(typeof(EldaTor.TOUCH_TYPES), f[1], true);
                    Raise(KeyEvent, e); break;
                case "INPUT": cardPad.Remove(e.Serial); e.Text = rest; Raise(InputEvent, e); break;
                case "LIST":
                    e.ListName = f[0]; e.Index = int.Parse(f[1]); e.KeyCode = f.Length > 2 ? int.Parse(f[2]) : 0;
                    e.Menge = f.Length > 3 ? int.Parse(f[3]) : 1;
                    Raise(ListEvent, e); break;
                case "MENU": e.Text = f.Length > 0 ? f[0] : ""; e.Text2 = f.Length > 1 ? f[1] : ""; Raise(MenuCardEvent, e); break;
                case "CARD":
                    e.Text = f[0]; e.Text2 = f.Length > 1 ? f[1] : "";
                    if (cardPad.Remove(e.Serial)) { e.Text = e.Text2; Raise(InputEvent, e); }
                    else Raise(CardEvent, e);
                    break;
                case "INFO":
                    e.Checksumme1 = int.Parse(f[0]); e.Checksumme2 = int.Parse(f[1]); e.Checksumme3 = int.Parse(f[2]);
                    Raise(InfoEvent, e); break;
                case "FAX": e.Text = rest; Raise(FaxEvent, e); break;
            }
        }

        void Raise(EventHandler<OmanEventArgs> handler, OmanEventArgs e)
        {
            if (handler != null) handler(this, e);
        }
        #endregion
    }
}
