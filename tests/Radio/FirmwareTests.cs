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
    /// Firmware through the EldaTor facade against the radio-network stand-in: handheld images,
    /// font and menu card pushed on the handheld's status telegram, and network device images
    /// through updateNetworkDevices. Each test makes its small files in a firmware folder of its own.
    /// </summary>
    public class FirmwareTests : IDisposable
    {
        private readonly NetworkTests net = new NetworkTests { Link = "/dev/ttyS58" };
        private readonly EldaTor.EldaTor lib = LibManager.getEldaTorInstance();
        private readonly string firmware = Path.Combine(Path.GetTempPath(), "radio8-fw-" + Guid.NewGuid().ToString("N"));
        private readonly List<string> events = new List<string>();

        public FirmwareTests()
        {
            foreach (string type in new[] { "DON", "MAX", "LEO_2" })
            {
                EldaTor.EldaTor._appSettings["updateable_" + type + "_desktop"] = "desktop.bin";
                EldaTor.EldaTor._appSettings["updateable_" + type + "_online"] = "online.BIN";
            }
            EldaTor.EldaTor._appSettings["updateable_OMT_master_image"] = "omt_master.bin";
            EldaTor.EldaTor._appSettings["updateable_OMT_slave_image"] = "omt_slave.bin";
            Directory.CreateDirectory(firmware);
            Assert.True(EldaTor.EldaTor.setFirmwarePath(firmware));
            lib.Codepage = EldaTor.EldaTor.Codepages.CODEPAGE_852;
            lib.StateChangedEvent += StateChanged;
            lib.ProgressChangedEvent += ProgressChanged;
            lib.ShutdownAllowedStateChangedEvent += ShutdownAllowed;
            lib.BLYUploadedEvent += BLYUploaded;
        }

        public void Dispose()
        {
            lib.StateChangedEvent -= StateChanged;
            lib.ProgressChangedEvent -= ProgressChanged;
            lib.ShutdownAllowedStateChangedEvent -= ShutdownAllowed;
            lib.BLYUploadedEvent -= BLYUploaded;
            net.Dispose();
            EldaTor.EldaTor.setFirmwareUpdateForceMode(false);
            ClassicFWUpdater._availableFirmwareVersions.Clear();
            Directory.Delete(firmware, true);
        }

        private void Add(string line)
        {
            lock (events)
                events.Add(line);
        }

        private void StateChanged(object sender, DeviceEventArgs e) { Add(e.device.Serialnumber + " " + e.device.Status); }
        private void ProgressChanged(object sender, DeviceEventArgs e) { Add(e.device.Serialnumber + " progress"); }
        private void ShutdownAllowed(object sender, ShutdownEventArgs e) { Add("prevent shutdown " + e.PreventShutdown); }
        private void BLYUploaded(object sender, DeviceEventArgs e) { Add(e.device.Serialnumber + " BLY uploaded"); }

        private string[] Events()
        {
            lock (events)
                return events.ToArray();
        }

        /// <summary>Writes a file of the given length under the firmware folder: each 128-byte block
        /// holds one value, so the images travel RLE-compressed; head, if given, starts the file.</summary>
        private byte[] MakeFile(string path, int length, int seed, byte[] head = null)
        {
            byte[] bytes = new byte[length];
            for (int i = 0; i < length; i++)
                bytes[i] = (byte)(seed + i / 128 % 5);
            if (head != null)
                Array.Copy(head, bytes, head.Length);
            path = Path.Combine(firmware, path);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, bytes);
            return bytes;
        }

        /// <summary>A handheld image: version, signature 55 AA A5 5A, the label in the odd bytes from 9.</summary>
        private byte[] MakeImage(string path, int length, byte major, byte minor, string label)
        {
            byte[] head = new byte[48];
            head[0] = major;
            head[1] = minor;
            new byte[] { 0x55, 0xAA, 0xA5, 0x5A }.CopyTo(head, 2);
            for (int i = 0; i < label.Length; i++)
                head[9 + 2 * i] = (byte)label[i];
            return MakeFile(path, length, major, head);
        }

        /// <summary>A codepage font: 49152 bytes ending in the codepage and its version.</summary>
        private byte[] MakeFont(string path)
        {
            byte[] bytes = MakeFile(path, 49152, 9);
            new byte[] { (byte)'8', (byte)'5', (byte)'2', 0, 2 }.CopyTo(bytes, 49152 - 5);
            File.WriteAllBytes(Path.Combine(firmware, path), bytes);
            return bytes;
        }

        /// <summary>The image the stand-in's device keeps for a flash target (hex as in its file names).</summary>
        private byte[] Held(int serial, string target)
        {
            string path = net.network.File(serial + "-" + target + ".bin");
            return File.Exists(path) ? File.ReadAllBytes(path) : new byte[0];
        }

        private bool Normal(int serial)
        {
            Device device = lib.device4serial(serial);
            return device.Status == Device.Stati.normal && device.FirwareUpgradesPending == 0;
        }

        [Fact]
        public void HandheldsTakeTheNewerImagesAndTheFontAndForceModeResendsAnEqualVersion()
        {
            var desktop = new Dictionary<string, byte[]>();
            var online = new Dictionary<string, byte[]>();
            foreach (string type in new[] { "DON", "MAX", "LEO_2" })
            {
                desktop[type] = MakeImage(type + "/desktop.bin", 16 * 128, 2, 1, "Desktop");
                online[type] = MakeImage(type + "/online.BIN", 0x2D000 + 8 * 128, 3, 0, "Online");
            }
            byte[] font = MakeFont("LEO_2/bb_oman.852");
            lib.readAvailableFWVersions();
            // left to the domain's unload, not disposed: the unshown window updates its list on the drivers' threads, which a Dispose would race
            MainForm form = new MainForm(lib, new ServicePackageVersion());
            {
                // DordaDex's list while the DON updates (its handler runs before this one; another device's event may be rebuilding the list meanwhile)
                lib.StateChangedEvent += (s, e) => { if (e.device.Serialnumber == 10001 && e.device.Status == Device.Stati.desktop_updating) Add("listed " + StandIn.WaitFor(() => NetworkTests.Row(form, 10001).Contains("desktop_updating"), 2)); };
                net.Connect("--device DON:10001 --device MAX:10002 --device LEO_2:10003");
                Assert.True(StandIn.WaitFor(() => new[] { "DON 10001", "MAX 10002", "LEO_2 10003" }.All(d => net.Seen("appeared " + d)), 20));
                // a DON takes its status in its power-on state: powering on again, it sends its status before its power-on
                net.Control("off 10001");
                Assert.True(StandIn.WaitFor(() => net.Seen("disappeared DON 10001"), 10));

                net.Control("on 10001");
                foreach (int serial in new[] { 10002, 10003 })
                    net.Control("status " + serial);
                Assert.True(StandIn.WaitFor(() => new[] { 10001, 10002, 10003 }.All(s => Normal(s) && net.Record(s).Any(l => l.EndsWith(" 10 1bfd"))), 30), string.Join(", ", Events()));
                Assert.Contains("listed True", Events());
                Assert.DoesNotContain("listed False", Events());
                // then its home screen, listed again
                Assert.True(StandIn.WaitFor(() => net.Record(10001).Last().Contains(NetworkTests.Hex("Don Menu")) && NetworkTests.Row(form, 10001).Contains("normal"), 10));
            }

            foreach (var part in new[] { new { Serial = 10001, Type = "DON" }, new { Serial = 10002, Type = "MAX" }, new { Serial = 10003, Type = "LEO_2" } })
            {
                Assert.Equal(desktop[part.Type], Held(part.Serial, "08000"));
                Assert.Equal(online[part.Type], Held(part.Serial, "28000").Concat(Held(part.Serial, "38000")).Concat(Held(part.Serial, "20000")));
            }
            Assert.Equal(font, Held(10003, "14000"));
            Assert.Empty(Held(10001, "14000"));
            string[] seen = Events();
            Assert.Contains("10001 desktop_updating", seen);
            Assert.Contains("10002 online3_updating", seen);
            Assert.Contains("10003 fonts_updating", seen);
            Assert.Contains("10003 progress", seen);
            Assert.Equal("prevent shutdown True", seen.First(e => e.StartsWith("prevent")));
            Assert.Equal("prevent shutdown False", seen.Last(e => e.StartsWith("prevent")));

            // equal versions now: nothing but the closing message, unless forced
            File.Delete(net.network.File("10002-08000.bin"));
            net.Control("status 10002");
            Assert.True(StandIn.WaitFor(() => net.Record(10002).Count(l => l.EndsWith(" 10 1bfd")) == 2, 10));
            Assert.Empty(Held(10002, "08000"));
            EldaTor.EldaTor.setFirmwareUpdateForceMode(true);
            net.Control("status 10002");
            Assert.True(StandIn.WaitFor(() => net.Record(10002).Count(l => l.EndsWith(" 10 1bfd")) == 3 && Normal(10002), 20));
            Assert.Equal(desktop["MAX"], Held(10002, "08000"));
        }

        [Fact]
        public void TheChosenMenuCardGoesFirstInTheHandheldsUpdate()
        {
            byte[] desktop = MakeImage("MAX/desktop.bin", 4 * 128, 2, 0, "Desktop");
            byte[] card = MakeFile("menu.bly", 4096, 40);
            lib.readAvailableFWVersions();
            ClassicFWUpdater.BLYFileName = Path.Combine(firmware, "menu.bly");
            net.Connect("--device MAX:10002");
            Assert.True(StandIn.WaitFor(() => net.Seen("appeared MAX 10002"), 20));

            net.Control("status 10002");
            Assert.True(StandIn.WaitFor(() => Normal(10002) && net.Record(10002).Any(l => l.EndsWith(" 10 1bfd")), 20), string.Join(", ", Events()));
            Assert.Equal(card, Held(10002, "3f000"));
            Assert.Equal(desktop, Held(10002, "08000"));
            Assert.Equal(new[] { "write 3f000 4096 bytes checksum ok", "write 08000 512 bytes checksum ok" }, net.Record(10002).Where(l => l.StartsWith("write")));
            Assert.Contains("10002 bly_updating", Events());
            Assert.Single(Events(), "10002 BLY uploaded");
        }

        /// <summary>Connects with the given network devices and waits until each is listed with its type and back to normal.</summary>
        private Device[] ConnectNetwork(string devices, params string[] expected)
        {
            net.Connect(devices);
            Device[] found = null;
            Assert.True(StandIn.WaitFor(() =>
            {
                found = expected.Select(e => lib.router4serial(int.Parse(e.Split(' ')[1]))).ToArray();
                return found.All(d => d != null && d.Status == Device.Stati.normal) && found.Select(d => d.Devicetype + " " + d.Serialnumber).SequenceEqual(expected);
            }, 20), string.Join(", ", found.Select(d => d == null ? "-" : d.Devicetype + " " + d.Serialnumber + " " + d.Status)));
            return found;
        }

        /// <summary>The stand-in's flash image of a network device from block <paramref name="block"/> on.</summary>
        private byte[] Flash(int serial, int block)
        {
            string path = net.network.File(serial + "-flash.bin");
            return File.Exists(path) ? File.ReadAllBytes(path).Skip(block * 128).ToArray() : new byte[0];
        }

        private static byte[] OMB2Image(byte[] bytes)
        {
            // first file block 64, 32 blocks, sent as block 64 on
            new byte[] { 64, 0, 32, 0, 64, 0 }.CopyTo(bytes, 8);
            return bytes;
        }

        [Fact]
        public void NetworkDevicesTakeTheirImagesAndFollowTheSendBufferToTheEnd()
        {
            byte[] router = MakeFile("ROUTER/router.bin", (192 + 448) * 128, 20);
            byte[] omb = MakeFile("OMB/omb.bin", (192 + 448) * 128, 25);
            byte[] omb2 = MakeFile("OMB_2/omb2.bin", 96 * 128, 30, OMB2Image(new byte[16]));
            byte[] omt = MakeFile("OMT/omt_master.bin", 640 * 128, 35);
            Device[] devices = ConnectNetwork("--device OMB:50000 --device OMB_2:50001 --device OMT:5000",
                "ROUTER 60000", "OMB 50000", "OMB_2 50001", "OMT 5000");
            // the OMT is listed from the router's scan, but telegrams reach it from its power-on on
            Assert.True(StandIn.WaitFor(() => File.ReadAllText(net.network.File("radio.log")).Contains(" rx 5000 1 40"), 10));

            // a router update holds every other back, so it goes alone
            lib.updateNetworkDevices(devices.Skip(1).ToList());
            Assert.All(devices.Skip(1), d => Assert.Equal(Device.Stati.FW_updating, d.Status));
            Assert.True(StandIn.WaitFor(() => devices.All(d => d.Status == Device.Stati.normal), 60), string.Join(", ", Events()));
            lib.updateNetworkDevices(devices.Take(1).ToList());
            // the routers of earlier connections are finalized meanwhile: their empty buffers do not end this update
            GC.Collect();
            GC.WaitForPendingFinalizers();
            Assert.True(StandIn.WaitFor(() => devices[0].Status == Device.Stati.normal, 60), string.Join(", ", Events()));

            Assert.Equal(router.Skip(192 * 128), Flash(60000, 192));
            Assert.Equal(omb.Skip(192 * 128), Flash(50000, 192));
            Assert.Equal(omb2.Skip(64 * 128).Take(32 * 128), Flash(50001, 64));
            Assert.Equal(omt.Skip(64 * 128).Take(576 * 128), Flash(5000, 64));
            string[] seen = Events();
            foreach (Device d in devices)
            {
                Assert.Contains(d.Serialnumber + " progress", seen);
                Assert.Equal(d.Serialnumber + " normal", seen.Last(e => e.StartsWith(d.Serialnumber + " ") && !e.EndsWith("progress")));
                Assert.Equal(0, d.Progress);
            }
        }

        [Fact]
        public void ADeviceWithoutItsImageIsSkippedAndTheOthersGoOn()
        {
            byte[] omb2 = MakeFile("OMB_2/omb2.bin", 96 * 128, 30, OMB2Image(new byte[16]));
            Device[] devices = ConnectNetwork("--device OMB_2:50001", "ROUTER 60000", "OMB_2 50001");

            lib.updateNetworkDevices(devices.ToList());
            Assert.True(StandIn.WaitFor(() => devices.All(d => d.Status == Device.Stati.normal) && Flash(50001, 64).Length > 0, 20), string.Join(", ", Events()));
            Assert.Equal(omb2.Skip(64 * 128).Take(32 * 128), Flash(50001, 64));
            Assert.Empty(Flash(60000, 0));
        }
    }
}
