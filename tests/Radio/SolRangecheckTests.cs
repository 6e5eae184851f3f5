using System;
using System.IO;
using System.Linq;
using EldaTor;
using Xunit;

namespace Tests.Radio
{
    /// <summary>
    /// A SOL on the radio network: its Hermes data travels in HERMES_DATA telegrams through the radio-network
    /// stand-in, which records the blocks it receives and answers the diagnostics echo.
    /// </summary>
    public class SolRangecheckTests : IDisposable
    {
        private const int Sol = 10101;
        private readonly NetworkTests net = new NetworkTests { Link = "/dev/ttyS55" };
        private readonly EldaTor.EldaTor lib = LibManager.getEldaTorInstance();
        private readonly string firmware = Path.Combine(Path.GetTempPath(), "radio-sol-" + Guid.NewGuid().ToString("N"));

        public SolRangecheckTests()
        {
            // as DordaDex's start: the firmware folder (no SOL image in it) and its versions
            Directory.CreateDirectory(firmware);
            EldaTor.EldaTor.setFirmwarePath(firmware);
            lib.readAvailableFWVersions();
        }

        public void Dispose()
        {
            net.Dispose();
            Directory.Delete(firmware, true);
        }

        /// <summary>The Hermes blocks the stand-in's SOL received: "service address hexdata" lines.</summary>
        private string[] Blocks()
        {
            string path = net.network.File(Sol + "-hermes.txt");
            return File.Exists(path) ? File.ReadAllLines(path) : new string[0];
        }

        [Fact]
        public void ASolOverRadioGetsTheRangeCheckWhoseRoundTripsShowAsProgressAndLogUntilItsEndButton()
        {
            string rangelog = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "rangelog.txt");
            Func<int> entries = () => NetworkTests.Lines(rangelog).Count(l => l.StartsWith(Sol + ", "));
            int before = entries();
            net.Connect("--device SOL:" + Sol + ":1.5");
            Assert.True(StandIn.WaitFor(() => net.Seen("appeared HERMES " + Sol), 20));
            Device sol = lib.device4serial(Sol);
            Assert.False(sol.isConnectedViaIP());
            Assert.Equal("1.5.0.0", sol.Version);

            Assert.True(StandIn.WaitFor(() => entries() >= before + 20, 10));
            Assert.Equal(Device.Stati.rangechecking, sol.Status);
            Assert.True(sol.Progress < 0, "progress " + sol.Progress);
            // a frontend block's address is its widget: the end button is the one that gets the text
            int end = int.Parse(Blocks().First(l => l.StartsWith("2 ") && l.EndsWith(NetworkTests.Hex("Rangecheck End"))).Split(' ')[1]);
            net.Control("send " + Sol + " 08 00 02 03 " + (end & 0xFF).ToString("x2") + (end >> 8).ToString("x2") + " 01");
            Assert.True(StandIn.WaitFor(() => sol.Status == Device.Stati.normal, 10));
            Assert.True(StandIn.WaitFor(() => Blocks().Any(l => l.StartsWith("2 ") && l.Contains(NetworkTests.Hex("Welcome to DordaDex"))), 10));
            string[] log = NetworkTests.Lines(rangelog);
            Assert.StartsWith("RangeLog stopped for snr " + Sol, log.Last(l => l.StartsWith("RangeLog")));
        }
    }
}
