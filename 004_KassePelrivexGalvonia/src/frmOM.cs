using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using AxEldaTor;

namespace KassePelrivexGalvonia
{
    /// <summary>
    /// Main form of the bridge: holds the terminal control axOman, one GalvoniaDevice per terminal
    /// of the INI, hands the control's events and the tills' requests to the devices and shows
    /// the log.
    /// </summary>
    public class frmOM : Form
    {
        internal AxOman axOman;
        private ListBox lstLog;
        private Timer timerKasse;

        /// <summary>Terminal serial -> device.</summary>
        internal Dictionary<int, GalvoniaDevice> Devices = new Dictionary<int, GalvoniaDevice>();

        public frmOM() : this(AppDomain.CurrentDomain.BaseDirectory + "Galvonia.ini")
        {
        }

        public frmOM(string iniFile)
        {
            Text = "Kasse Galvonia";
            Width = 640;
            Height = 480;
            axOman = new AxOman { Dock = DockStyle.Top, Height = 1 };
            lstLog = new ListBox { Dock = DockStyle.Fill, HorizontalScrollbar = true };
            Controls.Add(lstLog);
            Controls.Add(axOman);

            ReadSettings(iniFile);
            clsVariablen.frmOM = this;
            WriteLog.LogLine += ShowLog;
            clsHelpFunc.SperreFile();

            clsReadIni ini = new clsReadIni(iniFile);
            foreach (int serial in ini.HashOMWS.Keys)
            {
                GalvoniaDevice OD = new GalvoniaDevice(serial, this);
                OD.OMDaten = new GalvoniaDaten();
                OD.OMDaten.ListBonierung = new List<GalvoniaBonierung>();
                OD.OMDaten.UseOrdercardReader = clsVariablen.useOrdercardReader;
                // the terminal's own options (GalvoniaDaten's settings, e.g. IsGangFunktion=1, FaxArtikel=02004) from its section [OM<serial>]
                foreach (System.Collections.DictionaryEntry o in ini.GetSection("OM" + serial))
                {
                    // an option is a property or a field (e.g. ShowButtonChipRetr)
                    System.Reflection.PropertyInfo option = typeof(GalvoniaDaten).GetProperty((string)o.Key);
                    System.Reflection.FieldInfo field = typeof(GalvoniaDaten).GetField((string)o.Key);
                    Type type = option != null ? option.PropertyType : field.FieldType;
                    object value = type == typeof(bool) ? ini.GetBool("OM" + serial, (string)o.Key) : Convert.ChangeType(o.Value, type);
                    if (option != null) option.SetValue(OD.OMDaten, value, null);
                    else field.SetValue(OD.OMDaten, value);
                }
                Devices[serial] = OD;
                Directory.CreateDirectory(clsVariablen.GetPathOfWS(OD.WS));
            }

            axOman.PowerOnEvent += axOman_PowerOn;
            axOman.PowerOffEvent += axOman_PowerOff;
            axOman.KeyEvent += axOman_Key;
            axOman.InputEvent += axOman_Input;
            axOman.ListEvent += axOman_List;
            axOman.MenuCardEvent += axOman_MenuCard;
            axOman.CardEvent += axOman_Card;
            axOman.InfoEvent += axOman_Info;
            axOman.FaxEvent += axOman_Fax;

            timerKasse = new Timer { Interval = 200 };
            timerKasse.Tick += delegate { ReadKasseRequests(); };
            timerKasse.Start();
            WriteLog.WriteLogFile("Start: " + Devices.Count + " OM, INI " + iniFile);
        }

        /// <summary>Sets clsVariablen from the [Galvonia] and printer sections of the INI.</summary>
        private static void ReadSettings(string iniFile)
        {
            clsReadIni ini = new clsReadIni(iniFile);
            clsVariablen._GalvoniaIniFileName = iniFile;
            clsVariablen.Path = FullPath(ini.GetValue("Galvonia", "Path", string.Empty));
            clsVariablen.PathOM = FullPath(ini.GetValue("Galvonia", "PathOM", "OM"));
            clsVariablen.DoNotCheckKasseStart = ini.GetBool("Galvonia", "DoNotCheckKasseStart");
            clsVariablen.schweiz = ini.GetBool("Galvonia", "schweiz");
            clsVariablen.ShowDboxRedispAlt = ini.GetBool("Galvonia", "ShowDboxRedispAlt");
            clsVariablen.readLegicDataSegment = ini.GetBool("Galvonia", "readLegicDataSegment");
            clsVariablen.oldVersion = ini.GetBool("Galvonia", "oldVersion");
            clsVariablen.useOrdercardReader = ini.GetBool("Galvonia", "useOrdercardReader");
            clsVariablen.hashPrinterSNR = ini.GetSection("PrinterSNR");
            clsVariablen.hashPrinterHandles = new System.Collections.Hashtable();
            foreach (System.Collections.DictionaryEntry e in ini.GetSection("PrinterHandles"))
                clsVariablen.hashPrinterHandles[e.Key] = int.Parse((string)e.Value);
            Directory.CreateDirectory(clsVariablen.PathOM);
        }

        /// <summary>An absolute path with backslashes, as clsVariablen cuts its paths at them.</summary>
        private static string FullPath(string path)
        {
            if (path.Length == 0) path = Environment.CurrentDirectory;
            return System.IO.Path.GetFullPath(path.Replace('\\', '/')).TrimEnd('/').Replace('/', '\\');
        }

        private void ShowLog(object sender, string line)
        {
            if (InvokeRequired) { BeginInvoke((MethodInvoker)delegate { ShowLog(sender, line); }); return; }
            lstLog.Items.Add(line);
            if (lstLog.Items.Count > 1000) lstLog.Items.RemoveAt(0);
            lstLog.TopIndex = lstLog.Items.Count - 1;
        }

        /// <summary>Runs a call on a device; a state that does not handle it throws, which is logged.</summary>
        private void Forward(GalvoniaDevice OD, Action<GalvoniaDevice> call, string name)
        {
            try
            {
                call(OD);
            }
            catch (Exception e)
            {
                if (e is System.Reflection.TargetInvocationException && e.InnerException != null) e = e.InnerException;
                WriteLog.OnLogFileEvent(OD, new LogFileArgs(e, name, e.Message, "frmOM"));
            }
            // After a login the table entry follows (clsAnmeldung, clsAnmeldungChef).
            if (clsVariablen.showTischplan)
            {
                clsVariablen.showTischplan = false;
                OD.SetState(OD.GetTischplan);
                Forward(OD, d => d.CreateMask(), "CreateMask");
            }
        }

        private GalvoniaDevice Device(OmanEventArgs e)
        {
            GalvoniaDevice OD;
            if (!Devices.TryGetValue(e.Serial, out OD))
                WriteLog.WriteLogFile("OM " + e.Serial + " ist nicht in der INI");
            return OD;
        }

        private void axOman_PowerOn(object sender, OmanEventArgs e)
        {
            GalvoniaDevice OD = Device(e);
            if (OD == null) return;
            OD.OMDaten.Daten = e.Macro ? "MACRO" : string.Empty;
            OD.OMDaten.Daten2 = "START";
            OD.OMDaten.Checksumme1 = e.Checksumme1;
            OD.OMDaten.Checksumme2 = e.Checksumme2;
            OD.OMDaten.Checksumme3 = e.Checksumme3;
            OD.Status = GalvoniaDevice.GalvoniaStatus.Online;
            OD.SetState(OD.GetPowerOnState);
            Forward(OD, d => d.PowerOn(), "PowerOn");
            OD.SetState(OD.GetAnmeldung);
            Forward(OD, d => d.CreateMask(), "CreateMask");
        }

        private void axOman_PowerOff(object sender, OmanEventArgs e)
        {
            GalvoniaDevice OD = Device(e);
            if (OD == null) return;
            Forward(OD, d => d.PowerOff(), "PowerOff");
            OD.Status = GalvoniaDevice.GalvoniaStatus.Offline;
            OD.SetState(OD.GetPowerOffState);
        }

        private void axOman_Key(object sender, OmanEventArgs e)
        {
            GalvoniaDevice OD = Device(e);
            if (OD == null) return;
            OD.OMDaten.KeyCode = e.KeyCode;
            OD.OMDaten.TouchTypes = e.TouchType;
            Forward(OD, d => d.TouchButtonPressed(), "TouchButtonPressed");
        }

        private void axOman_Input(object sender, OmanEventArgs e)
        {
            GalvoniaDevice OD = Device(e);
            if (OD == null) return;
            OD.OMDaten.Daten = e.Text;
            Forward(OD, d => d.NumpadClosed(), "NumpadClosed");
        }

        private void axOman_List(object sender, OmanEventArgs e)
        {
            GalvoniaDevice OD = Device(e);
            if (OD == null) return;
            OD.OMDaten.ListIndex = e.Index;
            OD.OMDaten.Daten2 = e.ListName;
            OD.OMDaten.KeyCode = e.KeyCode;
            if (OD.GetState() == OD.GetDboxBeilagen) OD.OMDaten.BonierMenge = e.Menge.ToString();
            // The last product group's card, read back after article text and fax (clsBonierfenster).
            if (OD.OMDaten.HashArtikel != null && OD.OMDaten.HashArtikel.Contains(e.ListName))
            {
                clsVariablen.OMLetzteKarte = e.ListName;
                // An article picked in the order window is queued as a booking of the group's list.
                if (OD.GetState() == OD.GetBonierfenster && e.KeyCode == 0)
                    OD.OMDaten.ListBonierung.Add(new GalvoniaBonierung(e.Index, e.Menge, e.ListName));
            }
            Forward(OD, d => d.HandleDaten(), "HandleDaten");
        }

        private void axOman_MenuCard(object sender, OmanEventArgs e)
        {
            GalvoniaDevice OD = Device(e);
            if (OD == null) return;
            OD.OMDaten.Daten = e.Text;
            OD.OMDaten.Daten2 = e.Text2;
            // An article touch is booked through the menu card's article list; the card's back,
            // skip and storno keys (73, 74, 14) go to TouchMenuCard.
            int code;
            if (e.Text2.Length == 0 && int.TryParse(e.Text, out code))
            {
                OD.OMDaten.Daten = string.Empty;
                if (OD.OMDaten.HashMenuArtikel != null && OD.OMDaten.HashMenuArtikel.Contains(e.Text))
                    OD.OMDaten.ListBonierung.Add(new GalvoniaBonierung(1, string.Format("{0:D5}", int.Parse((string)OD.OMDaten.HashMenuArtikel[e.Text]))));
                else
                {
                    OD.OMDaten.KeyCode = code;
                    Forward(OD, d => d.TouchMenuCard(), "TouchMenuCard");
                    return;
                }
            }
            Forward(OD, d => d.HandleDaten(), "HandleDaten");
        }

        private void axOman_Card(object sender, OmanEventArgs e)
        {
            GalvoniaDevice OD = Device(e);
            if (OD == null) return;
            OD.OMDaten.Daten = e.Text;
            OD.OMDaten.Daten2 = e.Text2;
            OD.OMDaten.KeyCode = 1;
            // The chip dialog and the bill take a card through TouchMenuCard, the others through HandleDaten.
            if (OD.GetState() == OD.GetDboxReadChip || OD.GetState() == OD.GetRechnungsDruck)
                Forward(OD, d => d.TouchMenuCard(), "TouchMenuCard");
            else
                Forward(OD, d => d.HandleDaten(), "HandleDaten");
        }

        private void axOman_Info(object sender, OmanEventArgs e)
        {
            clsHelpFunc.WriteChecksumtoFile(e.Checksumme1, e.Checksumme2, e.Checksumme3, e.Serial);
        }

        /// <summary>
        /// The signature captured on the bill (clsRechnungsDruck SIGN): the image is kept as
        /// FilenameSign and, cropped to black and white (CropBitmap), becomes SignStream, the raster
        /// that PrintBillToOMGuertel sends in place of the bill's "Sign.bmp" line.
        /// </summary>
        private void axOman_Fax(object sender, OmanEventArgs e)
        {
            GalvoniaDevice OD = Device(e);
            // a side-dish sketch asked in the order window (SHOW-FAX) is kept where the till named it
            if (OD != null && OD.OMDaten.IsFAxBeilage && !string.IsNullOrEmpty(OD.OMDaten.FileFaxBeilage))
                File.Copy(e.Text, OD.OMDaten.FileFaxBeilage.Replace('\\', System.IO.Path.DirectorySeparatorChar), true);
            if (OD == null || OD.GetState() != OD.GetRechnungsDruck || string.IsNullOrEmpty(OD.OMDaten.FilenameSign)) return;
            Forward(OD, d =>
            {
                string file = d.OMDaten.FilenameSign.Replace('\\', System.IO.Path.DirectorySeparatorChar);
                Directory.CreateDirectory(System.IO.Path.GetDirectoryName(file));
                using (System.Drawing.Bitmap image = new System.Drawing.Bitmap(e.Text))
                using (System.Drawing.Bitmap sign = clsHelpFunc.CropBitmap(image, 5, 2, 1))
                {
                    image.Save(file, System.Drawing.Imaging.ImageFormat.Bmp);
                    d.OMDaten.SignStream = SignRaster(sign);
                }
            }, "Fax");
        }

        /// <summary>A black and white bitmap as a raster image command (GS v 0: 8 dots a byte, black = 1).</summary>
        private static string SignRaster(System.Drawing.Bitmap sign)
        {
            int widthBytes = (sign.Width + 7) / 8;
            List<byte> bytes = new List<byte> { 0x1D, 0x76, 0x30, 0, (byte)widthBytes, (byte)(widthBytes >> 8), (byte)sign.Height, (byte)(sign.Height >> 8) };
            for (int y = 0; y < sign.Height; y++)
                for (int x = 0; x < widthBytes * 8; x += 8)
                {
                    int b = 0;
                    for (int bit = 0; bit < 8; bit++)
                        if (x + bit < sign.Width && sign.GetPixel(x + bit, y).R < 128) b |= 0x80 >> bit;
                    bytes.Add((byte)b);
                }
            return System.Text.Encoding.Default.GetString(bytes.ToArray());
        }

        /// <summary>
        /// The lists a till's request carries beside OMList (the bill's payment types, the guest
        /// and operator lists) and the requests that clsHelpFunc carries out for a terminal:
        /// LoadWarengruppen (with the article list), LoadGAToOM, LoadBDToOM, SendingTestData,
        /// ShowDboxDiv (text in Daten2), AbortGalvonia, PrintToRFPrinterStation (part in Daten).
        /// </summary>
        private void KasseRequestHelpFunc(GalvoniaDevice OD, string name)
        {
            if (name == "CreateMask" && OD.GetState() == OD.GetRechnungsDruck && OD.OMDaten.Daten != "FW")
                OD.OMDaten.OMZaList = OD.OMDaten.OMList;
            switch (name)
            {
                case "LoadWarengruppen":
                    Forward(OD, d => { clsHelpFunc ch = new clsHelpFunc(d); ch.LadeArtikelToOM(); ch.LoadWarengruppen(); }, name);
                    break;
                case "LoadGAToOM":
                    OD.OMDaten.GaList = OD.OMDaten.OMList;
                    Forward(OD, d => new clsHelpFunc(d).LoadGAToOM(), name);
                    break;
                case "LoadBDToOM":
                    OD.OMDaten.BdList = OD.OMDaten.OMList;
                    Forward(OD, d => new clsHelpFunc(d).LoadBDToOM(), name);
                    break;
                case "SendingTestData":
                    Forward(OD, d => new clsHelpFunc(d).SendingTestData(), name);
                    break;
                case "ShowDboxDiv":
                    Forward(OD, clsHelpFunc.ShowDboxDiv, name);
                    break;
                case "AbortGalvonia":
                    Forward(OD, clsHelpFunc.AbortGalvonia, name);
                    break;
                case "PrintToRFPrinterStation":
                    Forward(OD, d => clsHelpFunc.PrintToRFPrinterStation(d.OMDaten.Daten, d.WS), name);
                    break;
            }
        }

        /// <summary>
        /// Takes each till's next request (see GalvoniaFilePCOM): sets the state and the data it
        /// names and calls the device method it names.
        /// </summary>
        internal void ReadKasseRequests()
        {
            foreach (GalvoniaDevice OD in Devices.Values)
            {
                if (OD.Status != GalvoniaDevice.GalvoniaStatus.Online || OD.GetState() == OD.GetPowerOffState) continue;
                List<string> request;
                try
                {
                    request = GalvoniaFilePCOM.ReadGalvoniaRequest(OD.WS);
                }
                catch (IOException)
                {
                    continue;
                }
                if (request == null || request.Count == 0) continue;
                string[] f = (request[0] + "|||||").Split('|');
                // Daten2 may hold '|' itself (SIGN, FW, GS): it takes every field between Daten and the last two.
                string[] r = request[0].Split('|');
                if (r.Length > 6) f = new[] { r[0], r[1], r[2], string.Join("|", r, 3, r.Length - 5), r[r.Length - 2], r[r.Length - 1] };
                OD.OMDaten.OMList = request.GetRange(1, request.Count - 1);
                if (f[1].Length > 0)
                {
                    System.Reflection.PropertyInfo state = typeof(GalvoniaDevice).GetProperty("Get" + f[1]);
                    if (state != null) OD.SetState((IGalvoniaState)state.GetValue(OD, null));
                }
                OD.OMDaten.Daten = f[2];
                OD.OMDaten.Daten2 = f[3];
                OD.OMDaten.MSGBoxDaten = f[4];
                if (f[2] == "SHOW-MENGESTORNO") OD.OMDaten.IMengeStorno = int.Parse(f[3]);
                // a signature asked for starts blank: the last guest's is not printed again
                if (f[2] == "SIGN") OD.OMDaten.SignStream = string.Empty;
                int mode;
                if (int.TryParse(f[5], out mode)) OD.OMDaten.MsgBoxMode = mode;
                System.Reflection.MethodInfo method = typeof(GalvoniaDevice).GetMethod(f[0], Type.EmptyTypes);
                KasseRequestHelpFunc(OD, f[0]);
                if (method != null) Forward(OD, d => method.Invoke(d, null), f[0]);
                // The order window sends one queued booking per round (clsBonierfenster.HandleDaten).
                if (f[0] == "CreateMask" && OD.GetState() == OD.GetBonierfenster && OD.OMDaten.ListBonierung.Count > 0)
                    Forward(OD, d => d.HandleDaten(), "HandleDaten");
                GalvoniaFilePCOM.DeleteGalvoniaSaveFile(OD.WS);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                timerKasse.Dispose();
                WriteLog.LogLine -= ShowLog;
                clsHelpFunc.CloseSperreFile();
            }
            base.Dispose(disposing);
        }
    }
}
