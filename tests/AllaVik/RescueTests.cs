/*
 * Drives AllaVik's MainForm on its own STA thread against the rescue_device.py script, whose
 * record.txt and flash.bin files show what the device received and wrote. Each test writes a
 * firmware image into the Firmware folder and starts the script. It then opens the script's link
 * file as the form's port and polls the form's state label until a final text appears. The
 * constructor and Dispose both reset the ZalmetroProtocol instance and the shutdown-prevention
 * flag, so a test starts without state left by an earlier one.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using AllaVik;
using AlroVo;
using Xunit;

namespace Tests.AllaVik
{
    /// <summary>
    /// AllaVik's window against the rescue device stand-in on a pseudo-terminal.
    /// </summary>
    public class RescueTests : IDisposable
    {
        private readonly MainForm form;
        private readonly Thread ui;
        /// <summary>
        /// Created by the constructor because the tests write and delete omb2.bin and omb3.bin
        /// here.
        /// </summary>
        private static readonly string firmwareFolder = Path.Combine(Support.SystemCenterInMyDocuments, "Firmware");

        public RescueTests()
        {
            // Drops any protocol instance an earlier test left, so the new form starts from a
            // fresh one.
            ZalmetroProtocol.DeleteInstance();
            PreventShutdownChanged.getInstance().PreventShutdown = false;
            Directory.CreateDirectory(firmwareFolder);
            MainForm created = null;
            // `created` is set on the UI thread and read by the wait below; Application.Run keeps
            // this thread busy until the form closes.
            ui = new Thread(() => { created = new MainForm(); Application.Run(created); });
            // WinForms windows need a single-threaded apartment.
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            // The handle must exist before the tests can Invoke onto the form.
            Assert.True(StandIn.WaitFor(() => created != null && created.IsHandleCreated, 20));
            form = created;
        }

        public void Dispose()
        {
            PreventShutdownChanged.getInstance().PreventShutdown = false;
            // Invoke needs a live message loop, so a form already closed by a test, which ends the
            // thread, is skipped.
            if (ui.IsAlive)
                form.Invoke(new MethodInvoker(form.Close));
            ui.Join(10000);
            ZalmetroProtocol.DeleteInstance();
        }

        private string State
        {
            // The label belongs to the UI thread, so its text is read through Invoke.
            get { return (string)form.Invoke(new Func<string>(() => form.stateLabel.Text)); }
        }

        private StandIn Device(int serial, string bootParameter, string more = "", int openAfterMs = 0)
        {
            StandIn device = new StandIn("rescue_device/rescue_device.py", "--link link --serial " + serial + " --boot-param " + bootParameter + " " + more);
            // With openAfterMs above zero, the device script runs that long before the port is
            // opened, as a user opening late would do.
            Thread.Sleep(openAfterMs);
            form.Invoke(new MethodInvoker(() => form.OpenPort(device.File("link"))));
            return device;
        }

        /// <summary>An OMB2 image: header with start sector 1, 3 sectors, target sector 200; data holding DLEs.</summary>
        private static byte[] WriteOmb2Firmware(int length = 4 * 128)
        {
            byte[] file = new byte[length];
            // The first 16 bytes stay zero apart from the header fields set below.
            for (int i = 16; i < file.Length; i++)
                file[i] = (byte)(i * 7 % 251);
            file[8] = 1;
            file[10] = 3;
            file[12] = 200;
            // Puts the byte pair 10 03 inside the flashed data. AssertFlashed then checks that it
            // reached flash.bin unchanged.
            file[300] = 0x10;
            file[301] = 0x03;
            File.WriteAllBytes(Path.Combine(firmwareFolder, "omb2.bin"), file);
            return file;
        }

        private static void AssertFlashed(StandIn device, byte[] file)
        {
            Assert.Equal(new[] { "boot ack", "erase 8055aa", "sector 200", "sector 201", "sector 202", "reboot 00" }, File.ReadAllLines(device.File("record.txt")));
            byte[] flash = File.ReadAllBytes(device.File("flash.bin"));
            // Compares everything from sector 200 onward, so flash.bin must end right after the
            // last sector written.
            Assert.Equal(file.Skip(128).ToArray(), flash.Skip(200 * 128).ToArray());
        }

        [Fact]
        public void FlashesAnOmb2OpenedLateTelegramByTelegramWithProgress()
        {
            byte[] file = WriteOmb2Firmware();
            // the port is opened as a user would, after the device has sent several boot requests
            using (StandIn device = Device(52790, "02", "", 3500))
            {
                Assert.True(StandIn.WaitFor(() => State.StartsWith("finished"), 30), State);
                AssertFlashed(device, file);
                Assert.Equal(100, (int)form.Invoke(new Func<int>(() => form.progressBar.Value)));
                Assert.False(PreventShutdownChanged.getInstance().PreventShutdown);
            }
        }

        [Fact]
        public void FlashesAnOmb2WhoseLastSectorIsShortFilledUpWithZeros()
        {
            // 444 bytes give 316 bytes after the 128-byte start. Three sectors need 384 bytes, so
            // the expected flash is the file followed by 68 zero bytes.
            byte[] file = WriteOmb2Firmware(3 * 128 + 60);
            using (StandIn device = Device(52790, "02"))
            {
                Assert.True(StandIn.WaitFor(() => State.StartsWith("finished"), 30), State);
                AssertFlashed(device, file.Concat(new byte[68]).ToArray());
            }
        }

        [Fact]
        public void AnOmb3BackInItsBootLoaderMidFlashGetsItsAckFirstAndIsFlashedAgain()
        {
            // sector info at 1190: start sector 10, 3 sectors, target sector 200
            byte[] file = new byte[13 * 128];
            for (int i = 0; i < file.Length; i++)
                file[i] = (byte)(i * 7 % 251);
            // Little-endian 16-bit values: start 10, count 3, target 200. Bytes 1280 to 1663 are
            // flashed, so this info at 1190 lies outside the flashed range.
            new byte[] { 10, 0, 3, 0, 200, 0 }.CopyTo(file, 1190);
            File.WriteAllBytes(Path.Combine(firmwareFolder, "omb3.bin"), file);
            // --reboot-after 2 makes the script fall back to its boot loader during the flash. The
            // record then shows the flash starting over from the boot ack.
            using (StandIn device = Device(52790, "03", "--reboot-after 2"))
            {
                Assert.True(StandIn.WaitFor(() => State.StartsWith("finished"), 30), State);
                // the sector sent as the device fell back is ignored once, not resent in place of the boot ack
                Assert.Equal(new[] { "boot ack", "erase 8054aa", "sector 200", "ignored 3", "boot ack", "erase 8054aa", "sector 200", "sector 201", "sector 202", "reboot 00" },
                    File.ReadAllLines(device.File("record.txt")));
                Assert.Equal(file.Skip(10 * 128).ToArray(), File.ReadAllBytes(device.File("flash.bin")).Skip(200 * 128).ToArray());
            }
        }

        [Fact]
        public void ShowsAnUnknownDeviceAndAnOldOmb()
        {
            // Serial 1234 gets no device type, and serial 50001 gets the old-OMB text. The test
            // shows no other serial ranges.
            using (Device(1234, "02"))
                Assert.True(StandIn.WaitFor(() => State == "unknown device 1234", 10), State);
            // a boot parameter holding 10 03 must not cut the frame
            using (Device(50001, "1003"))
                Assert.True(StandIn.WaitFor(() => State == "old OMB: it cannot be rescued", 10), State);
        }

        [Fact]
        public void AMissingFirmwareIsNamedUntilTheAbortAndStartOverLeavesNothingOfThatFlash()
        {
            string path = Path.Combine(firmwareFolder, "omb2.bin");
            File.Delete(path);
            string missing = "no firmware for OMB_2 52790: " + path + " is missing";
            using (Device(52790, "02"))
            {
                // The missing file's full path is part of the state text.
                Assert.True(StandIn.WaitFor(() => State == missing, 10), State);
                form.Invoke(new MethodInvoker(form.Close));
                // The refused Close leaves the form visible, and the state names the running
                // flash.
                Assert.True(form.Visible);
                Assert.Equal("a flash is running: closing is refused", State);
                Assert.True(StandIn.WaitFor(() => State == "aborted: " + missing, 45), State);
                Assert.False(PreventShutdownChanged.getInstance().PreventShutdown);
            }
            // Restores the firmware so the same form, after StartOver, can flash again.
            WriteOmb2Firmware();
            form.Invoke(new MethodInvoker(form.StartOver));
            // --silent-after 3 stops the device answering after the third telegram, so the flash
            // must end with the no-answer abort.
            using (StandIn device = Device(52790, "02", "--silent-after 3"))
            {
                Assert.True(StandIn.WaitFor(() => State == "OMB_2 52790 flashing", 10), State);
                Assert.True(StandIn.WaitFor(() => State == "aborted: the device does not answer", 45), State);
                // a new queue: its numbers start again, and the unanswered telegram is resent once
                Assert.Equal(new[] { "boot ack", "erase 8055aa", "sector 200", "sector 201", "silent 4", "silent 4" }, File.ReadAllLines(device.File("record.txt")));
            }
            form.Invoke(new MethodInvoker(form.Close));
            // The form closed, so the UI thread ends; Dispose then finds it no longer alive and
            // skips its own Invoke.
            Assert.True(ui.Join(10000));
        }
    }
}
