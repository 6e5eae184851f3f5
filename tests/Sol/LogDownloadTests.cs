using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using EldaTor;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace Tests.Sol
{
    public class LogDownloadTests : Sol
    {
        public LogDownloadTests() : base(7002, 25102)
        {
        }

        /// <summary>
        /// Called from Sol's constructor after firmware is assigned and its SOL folder created, but
        /// before this class's constructor body runs, so it may rely only on base fields.
        /// </summary>
        protected override void Firmware()
        {
            // The .tag each log folder gets before it is listed.
            File.WriteAllText(Path.Combine(firmware, "dummy.txt"), "tag\n");
        }

        [Fact]
        public void TheLogFolderArrivesAsLogfileZipAfterTheLogFilterAndStaysAsItWas()
        {
            device.LogFilter(Device.LogLevel.warning, true, false, false, true, false);
            // Service CommandStation_Input (0x82 = 130), address 1: SET_LOG_FILTER, channel 1, level, source mask router|client.
            Assert.True(StandIn.WaitFor(() => Record().Contains("130 1 01010" + (int)Device.LogLevel.warning + "04000080"), 10));

            // a requested folder the SOL does not have is left out of both passes
            device.logFileDownload(new StringCollection { "logs", "nolog" });
            string zip = null;
            // Matches a logfile.zip anywhere under the log path, then requires its folder to hold
            // nothing else and the file to open as a zip; the poll repeats until all three hold,
            // for up to 30 seconds.
            Assert.True(StandIn.WaitFor(() => (zip = Directory.GetFiles(EldaTor.EldaTor.getLogfilePath(), "logfile.zip", SearchOption.AllDirectories).FirstOrDefault()) != null
                && Directory.GetFileSystemEntries(Path.GetDirectoryName(zip)).Length == 1 && Readable(zip), 30));
            Assert.Equal(Device.Stati.normal, device.Status);
            Assert.False(Directory.Exists(sol.File("files/nolog")), "the missing folder was tagged");
            // The zip's folder name starts with the device type and serial, e.g. HERMES_7002_
            // followed by more text.
            Assert.StartsWith("HERMES_7002_", Path.GetFileName(Path.GetDirectoryName(zip)));
            using (ZipFile file = new ZipFile(zip))
            {
                // Sorted names, exactly three, so the zip holds nothing for nolog and no tag file.
                Assert.Equal(new[] { "logs/hermes.log", "logs/messages.log", "status.txt" }, file.Cast<ZipEntry>().Select(e => e.Name).OrderBy(n => n));
                Assert.Equal(File.ReadAllText(sol.File("files/logs/messages.log")), new StreamReader(file.GetInputStream(file.GetEntry("logs/messages.log"))).ReadToEnd());
                Assert.Contains("serial=7002", new StreamReader(file.GetInputStream(file.GetEntry("status.txt"))).ReadToEnd());
            }

            // The finished download's watchdog handlers are gone: a later timeout reaches only the status request.
            byte[] before = File.ReadAllBytes(zip);
            // Locked because StateChangedEvent may be raised on a thread other than the test's.
            List<Device.Stati> states = new List<Device.Stati>();
            EldaTor.EldaTor.StateChanged onState = (s, e) => { lock (states) states.Add(e.device.Status); };
            lib.StateChangedEvent += onState;
            // Muting makes the status request below time out.
            Assert.StartsWith("ok", Control("mute"));
            Dictionary<string, string> status = null;
            device.requestHermesStatus2((o, e) => status = e.Args);
            Assert.True(StandIn.WaitFor(() => status != null, 10));
            lib.StateChangedEvent -= onState;
            // A timed-out request still calls its callback, with a dictionary whose only key is
            // timeout.
            Assert.Equal(new[] { "timeout" }, status.Keys);
            // Only the request's own two transitions; any state change caused by the finished
            // download would add entries here.
            Assert.Equal(new List<Device.Stati> { Device.Stati.requesting_status, Device.Stati.normal }, states);
            // The timeout leaves the zip unchanged byte for byte.
            Assert.Equal(before, File.ReadAllBytes(zip));
        }

        /// <summary>
        /// Succeeds only if ZipFile can open the file; an IOException counts as not yet readable,
        /// and any other exception is not caught here.
        /// </summary>
        private static bool Readable(string zip)
        {
            try
            {
                new ZipFile(zip).Close();
                return true;
            }
            catch (IOException)
            {
                return false;
            }
        }
    }
}
