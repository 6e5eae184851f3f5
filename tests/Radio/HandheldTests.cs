using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EldaTor;
using Galvonia.DordaDex.GUI;
using Xunit;

namespace Tests.Radio
{
    /// <summary>
    /// Handheld tools against the radio-network stand-in: a DON's own menu (range check, file fonts,
    /// Bluetooth), belt printer images and printer test of a MAX and a LEO_2, menu-card designer mode.
    /// The stand-in plays the user's touches ("button SERIAL ID") and answers each keyboard-buffer request.
    /// </summary>
    public class HandheldTests : IDisposable
    {
        private const int Don = 10091;
        private readonly NetworkTests net = new NetworkTests { Link = "/dev/ttyS59" };
        private readonly EldaTor.EldaTor lib = LibManager.getEldaTorInstance();
        private readonly string folder = Path.Combine(Path.GetTempPath(), "radio9-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Filled on the facade's event threads, so every read and write takes its lock.
        /// </summary>
        private readonly List<int> progress = new List<int>();

        public HandheldTests()
        {
            Directory.CreateDirectory(folder);
            lib.ProgressChangedEvent += ProgressChanged;
        }

        public void Dispose()
        {
            lib.ProgressChangedEvent -= ProgressChanged;
            lib.MenuCardDesignerMode = false;
            EldaTor.EldaTor.printerImageA = EldaTor.EldaTor.printerImageB = "";
            net.Dispose();
            Directory.Delete(folder, true);
        }

        private void ProgressChanged(object sender, DeviceEventArgs e)
        {
            lock (progress)
                progress.Add(e.device.Progress);
        }

        /// <summary>Connects with one DON and waits for its home screen.</summary>
        private void ConnectDon()
        {
            net.Connect("--device DON:" + Don);
            Assert.True(StandIn.WaitFor(() => Screens(Don).Contains(NetworkTests.Hex("Don Menu")), 20));
        }

        /// <summary>
        /// Joins the whole history, so Contains finds a screen whenever it was sent, not only the
        /// latest one.
        /// </summary>
        private string Screens(int serial)
        {
            return string.Join("\n", net.Record(serial));
        }

        /// <summary>Touches a button of the handheld's screen and waits for the screen with the text that answers it.</summary>
        private void Touch(int id, string answer)
        {
            // Counts the lines first so that only screens recorded after the touch count; an
            // earlier screen with the same text would otherwise end the wait at once.
            int before = net.Record(Don).Length;
            net.Control("button " + Don + " " + id);
            Assert.True(StandIn.WaitFor(() => net.Record(Don).Skip(before).Any(l => l.Contains(NetworkTests.Hex(answer))), 10), answer);
        }

        [Fact]
        public void TheRangeCheckFromTheDonMenuShowsTheRateAsProgressAndLogsEachRoundTrip()
        {
            // The range log lives in the personal folder and survives earlier runs, so the test
            // counts this DON's entries first and then waits for at least 20 more.
            string rangelog = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "rangelog.txt");
            Func<int> entries = () => NetworkTests.Lines(rangelog).Count(l => l.StartsWith(Don + ", "));
            int before = entries();
            ConnectDon();

            Touch(101, "Rangecheck End");
            Device don = lib.device4serial(Don);
            Assert.True(StandIn.WaitFor(() => entries() >= before + 20, 10));
            Assert.Equal(Device.Stati.rangechecking, don.Status);
            Assert.True(don.Progress < 0, "progress " + don.Progress);

            // its own end button (a key in transparent key mode) ends it at the next round trip and the home screen comes back
            net.Control("button " + Don + " 100");
            Assert.True(StandIn.WaitFor(() => don.Status == Device.Stati.normal, 10));
            Assert.True(StandIn.WaitFor(() => net.Record(Don).Last().Contains(NetworkTests.Hex("Don Menu")), 10));
            string[] log = NetworkTests.Lines(rangelog);
            // The log keeps lines from earlier runs, so the latest start line is the one this run
            // wrote.
            Assert.StartsWith("RangeLog started for snr " + Don, log.Last(l => l.StartsWith("RangeLog started")));
            Assert.StartsWith("RangeLog stopped for snr " + Don, log.Last());
        }

        [Fact]
        public void TheFileFontsMenuUploadsTheFontFileAndTheViewerPagesThroughTheFonts()
        {
            byte[] font = Enumerable.Range(0, 3 * 128).Select(i => (byte)(i * 7)).ToArray();
            File.WriteAllBytes(Path.Combine(folder, "CHFONT.DON"), font);
            Assert.True(EldaTor.EldaTor.setFirmwarePath(folder));
            ConnectDon();
            Device don = lib.device4serial(Don);

            Touch(104, "File Fonts");
            Touch(101, "downloading file");
            Assert.Equal(Device.Stati.fonts_updating, don.Status);
            Assert.True(StandIn.WaitFor(() => don.Status == Device.Stati.normal, 10));
            Assert.Equal(font, File.ReadAllBytes(net.network.File(Don + "-FONT.bin")));
            // Three 128-byte blocks give 1/3, 2/3 and 3/3, reported as 33, 67 and 100, then 0 once
            // the upload ends; Distinct collapses repeated reports of one value.
            lock (progress)
                Assert.Equal(new[] { 33, 67, 100, 0 }, progress.Distinct());
            Assert.True(StandIn.WaitFor(() => net.Record(Don).Last().Contains(NetworkTests.Hex("Don Menu")), 10));

            Touch(104, "File Fonts");
            Touch(102, "page 0/89");
            Assert.Contains("8000800180028003", net.Record(Don).Last());
            Touch(51, "page 1/89");
            Assert.Contains("803f80408041", net.Record(Don).Last());
            Touch(52, "File Fonts");
        }

        [Fact]
        public void TheBluetoothMenuOfTheDonComesFromItsHomeMenu()
        {
            ConnectDon();
            // By the button layout 1b 8e 03 id 48 text 00, id 0x66 is button 102, which carries
            // Bluetooth and is the button touched next.
            Assert.Contains("1b8e036648" + NetworkTests.Hex("Bluetooth") + "00", net.Record(Don)[0]);

            Touch(102, "Exit");
            Assert.Contains(NetworkTests.Hex("DON Bluetooth"), Screens(Don));
            Assert.Contains(NetworkTests.Hex("Upload Image"), Screens(Don));
            Touch(101, "DON Bluetooth");
        }

        [Fact]
        public void InMenuCardDesignerModeTheCatalogueIsSkippedAndAPoweringOnDonGetsTheMenuCard()
        {
            Directory.CreateDirectory(Path.Combine(folder, "DON"));
            File.WriteAllBytes(Path.Combine(folder, "DON", "term1.fnt"), new byte[] { 0, 0, (byte)'S', (byte)'T', (byte)'D', 1, 2 });
            Assert.True(EldaTor.EldaTor.setFirmwarePath(folder));
            lib.MenuCardDesignerMode = true;
            // With designer mode on, reading the catalogue must leave the version list unchanged
            // even though a DON font file is present.
            int available = ClassicFWUpdater._availableFirmwareVersions.Count;
            lib.readAvailableFWVersions();
            Assert.Equal(available, ClassicFWUpdater._availableFirmwareVersions.Count);

            net.Connect("--device DON:" + Don);
            Assert.True(StandIn.WaitFor(() => net.Seen("appeared DON " + Don), 20));
            Assert.True(StandIn.WaitFor(() => Screens(Don).Contains(NetworkTests.Hex("DonMenuCard")), 10));
            Assert.DoesNotContain(NetworkTests.Hex("Don Menu"), Screens(Don));
        }

        /// <summary>A 1-bit BMP 368 dots wide (rows of 48 bytes, bottom-up) whose rows are filled with the given bytes.</summary>
        private string Bitmap(string name, params byte[] rows)
        {
            // The header takes 62 bytes: a 14-byte file header, a 40-byte info header and a
            // two-colour palette. A row of 368 dots needs 46 bytes and is padded to 48, a multiple
            // of 4; only the 46 pixel bytes are filled.
            byte[] bmp = new byte[62 + 48 * rows.Length];
            bmp[0] = (byte)'B';
            bmp[1] = (byte)'M';
            bmp[10] = 62;
            bmp[18] = 368 & 0xFF;
            bmp[19] = 368 >> 8;
            // Height is a single byte here, so at most 255 rows.
            bmp[22] = (byte)rows.Length;
            for (int row = 0; row < rows.Length; row++)
                for (int i = 0; i < 46; i++)
                    bmp[62 + 48 * (rows.Length - 1 - row) + i] = rows[row];
            string path = Path.Combine(folder, name);
            File.WriteAllBytes(path, bmp);
            return path;
        }

        [Fact]
        public void AMaxAndALeo2GetTheBeltPrinterImagesAndTheMaxPrintsThePrinterTest()
        {
            // Image A has two rows and image B one, so three image-line telegrams are expected.
            EldaTor.EldaTor.printerImageA = Bitmap("a.bmp", 0xA1, 0xA2);
            EldaTor.EldaTor.printerImageB = Bitmap("b.bmp", 0xB1);
            // The form is created but never shown, so Click runs the button handler on this
            // thread.
            using (MainForm form = new MainForm(lib, new ServicePackageVersion()))
            {
                net.Connect("--device MAX:10092 --device LEO_2:10093");
                // define image line: ESC AF 06 35 height line image 70 01 height 00, 46 pixel bytes
                string a1 = "1baf0635020101700102" + "00" + string.Concat(Enumerable.Repeat("a1", 46));
                string a2 = "1baf0635020201700102" + "00" + string.Concat(Enumerable.Repeat("a2", 46));
                string b1 = "1baf0635010102700101" + "00" + string.Concat(Enumerable.Repeat("b1", 46));
                // Both handhelds must receive every line of both images.
                foreach (int serial in new[] { 10092, 10093 })
                    Assert.True(StandIn.WaitFor(() => new[] { a1, a2, b1 }.All(Screens(serial).Contains), 20), serial + ": " + Screens(serial));

                // The job is then the first telegram recorded after the click.
                int before = net.Record(10092).Length;
                NetworkTests.Click(form, "Belt printer test");
                Assert.True(StandIn.WaitFor(() => net.Record(10092).Length > before, 10));
                string job = net.Record(10092)[before];
                // The text before the first space is the telegram number, so it is cut off before
                // the instruction and data are compared.
                Assert.StartsWith("10 1bae00020000", job.Substring(job.IndexOf(' ') + 1));
                Assert.Contains(NetworkTests.Hex("Hello World\r"), job);
                Assert.Contains(NetworkTests.Hex(" last text"), job);
            }
        }
    }
}
