/*
 * Starts the DordaDex program through its assembly's entry point on a thread of its own, after
 * laying out the firmware files it reads at startup. It then checks what startup loaded: the
 * window title, the library instance, settings, firmware and log paths, the codepage, the firmware
 * catalogue and the archive's version. The second test builds MainForm directly and connects it
 * first to the null port and then to a port that does not exist.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using EldaTor;
using Galvonia.DordaDex.GUI;
using ICSharpCode.SharpZipLib.GZip;
using ICSharpCode.SharpZipLib.Tar;
using Xunit;

namespace Tests.DordaDex
{
    public class StartTests
    {
        /// <summary>
        /// The firmware folder sits under the user's Personal folder, and the test asserts that
        /// getFirmwarePath returns exactly this path.
        /// </summary>
        private static readonly string Firmware = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Galvonia", "DordaDex", "Firmware");

        [Fact]
        public void StartLoadsTheSettingsAndTheCatalogueAndShowsTheVersion()
        {
            // A DON desktop image 2.05 and a SOL archive 1.2.3.4, under the names tests/App.config gives.
            Directory.CreateDirectory(Path.Combine(Firmware, "DON"));
            Directory.CreateDirectory(Path.Combine(Firmware, "SOL"));
            // The image's first two bytes, 5 and 2, are the version number that the catalogue
            // check below expects.
            byte[] desktop = new byte[48];
            new byte[] { 5, 2, 0x55, 0xAA, 0xA5, 0x5A }.CopyTo(desktop, 0);
            // Writes "Desktop" one character to every second byte from offset 9, so it spans
            // offsets 9 to 21 with zero bytes in between.
            for (int i = 0; i < "Desktop".Length; i++)
                desktop[9 + 2 * i] = (byte)"Desktop"[i];
            File.WriteAllBytes(Path.Combine(Firmware, "DON", "desktop.bin"), desktop);
            byte[] version = Encoding.ASCII.GetBytes("1.2.3.4\n");
            using (TarOutputStream tar = new TarOutputStream(new GZipOutputStream(File.Create(Path.Combine(Firmware, "SOL", "sol.tgz"))), Encoding.ASCII))
            {
                TarEntry entry = TarEntry.CreateTarEntry("om_version");
                // A tar header carries the entry's size, so Size is set before PutNextEntry.
                // Leaving the using block closes the streams and finishes the archive before the
                // program starts.
                entry.Size = version.Length;
                tar.PutNextEntry(entry);
                tar.Write(version, 0, version.Length);
                tar.CloseEntry();
            }

            MainForm form = null;
            Thread ui = new Thread(() => typeof(MainForm).Assembly.EntryPoint.Invoke(null, null));
            // A WinForms UI thread needs a single-threaded apartment.
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            // Polls the open forms until the program's main form has appeared.
            Assert.True(StandIn.WaitFor(() => (form = Application.OpenForms.OfType<MainForm>().FirstOrDefault()) != null, 20));
            // Text is read through Invoke because the form belongs to the UI thread.
            Assert.Equal("DordaDex V6.17.0.0", (string)form.Invoke(new Func<string>(() => form.Text)));
            Assert.Same(LibManager.getEldaTorInstance(), form.lib);
            Assert.Equal("sol.tgz", EldaTor.EldaTor._appSettings["updateable_SOL_image"]);
            Assert.Equal(Firmware, EldaTor.EldaTor.getFirmwarePath());
            Assert.True(Directory.Exists(EldaTor.EldaTor.getLogfilePath()));
            Assert.Equal(EldaTor.EldaTor.Codepages.CODEPAGE_852, form.lib.Codepage);
            Assert.Contains(ClassicFWUpdater._availableFirmwareVersions, v => v._deviceType == Device.DeviceType.DON
                && v._firmwareVersionType == FirmwareVersion.firmwareVersionTypes.Desktop && v._firmwareVersionNumber.SequenceEqual(new byte[] { 5, 2 }));
            Assert.Equal("1.2.3.4", HermesFWUploader.HermesFWVersion.Version);
            // Close runs on the UI thread through Invoke, and the test then expects that thread to
            // end within 10 seconds.
            form.Invoke(new MethodInvoker(form.Close));
            Assert.True(ui.Join(10000));
        }

        [Fact]
        public void ThePortNoneConnectsAndAPortThatDoesNotExistIsRefused()
        {
            // Here MainForm is built directly on the test thread, without the entry point.
            using (MainForm form = new MainForm(Program.Setup(), new ServicePackageVersion()))
            {
                form.Connect(EldaTor.EldaTor.NULLCOMPORT);
                Assert.Equal(EldaTor.EldaTor.NULLCOMPORT, form.lib.ComPort);
                Assert.Empty(form.deviceList.Items);

                form.Connect("/dev/ttyS_missing");
                Assert.Equal(EldaTor.EldaTor.NULLCOMPORT, form.lib.ComPort);
                Assert.StartsWith("Port /dev/ttyS_missing refused", form.stateLabel.Text);
                form.lib.disconnectFromOmanNetwork();
            }
        }
    }
}
