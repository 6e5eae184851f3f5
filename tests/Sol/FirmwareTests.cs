/*
 * Checks a SOL firmware upload in which the base Sol constructor calls the Firmware override
 * before the catalogue is read, so the uploader finds a newer image. Firmware writes a gzip tar
 * archive, and the test starts the upload, waits until the SOL reports the new version, compares
 * the copied file byte for byte, and checks the maintenance blocks: the first, a chunk block and
 * the final block. It ends by switching the global force mode on and then off again.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using EldaTor;
using ICSharpCode.SharpZipLib.GZip;
using ICSharpCode.SharpZipLib.Tar;
using Xunit;

namespace Tests.Sol
{
    public class FirmwareTests : Sol
    {
        public FirmwareTests() : base(7006, 25106, "--version 1.2.0.0")
        {
        }

        /// <summary>SOL/sol.tgz (updateable_SOL_image): om_version 1.3.0.0 and 24 kB that do not compress.</summary>
        protected override void Firmware()
        {
            // The tar is written into a gzip stream into the file, and leaving the using block
            // closes the whole chain, which completes the archive before the base class reads it.
            using (TarOutputStream tar = new TarOutputStream(new GZipOutputStream(File.Create(Path.Combine(firmware, "SOL", "sol.tgz"))), Encoding.ASCII))
            {
                Add(tar, "om_version", Encoding.ASCII.GetBytes("1.3.0.0\n"));
                byte[] payload = new byte[24000];
                // The fixed seed gives the same bytes on every run, and random bytes hardly
                // compress, so the archive keeps roughly its 24 kB.
                new Random(6).NextBytes(payload);
                Add(tar, "rootfs.img", payload);
            }
        }

        private static void Add(TarOutputStream tar, string name, byte[] data)
        {
            TarEntry entry = TarEntry.CreateTarEntry(name);
            // The size is set before PutNextEntry because the tar header written there records it,
            // and exactly that many bytes are written afterwards.
            entry.Size = data.Length;
            tar.PutNextEntry(entry);
            tar.Write(data, 0, data.Length);
            tar.CloseEntry();
        }

        [Fact]
        public void ANewerImageIsSentInChunksFinishedAndTheSolRestartsWithIt()
        {
            Assert.Equal("1.3.0.0", HermesFWUploader.HermesFWVersion.Version);
            Assert.Equal("1.3.0.0", device.NewerFirmwareVersion);
            Assert.True(HermesFWUploader.HermesFWVersion.hasNewerVersion(device));

            device.fwUpdater = new HermesFWUploader(device, Path.GetFileName(lib.getHermesArchiveFileName()));
            device.fwUpdater.rebootDeviceAfterUpload = true;
            device.fwUpdater.start();
            Assert.Equal(Device.Stati.FW_updating, device.Status);
            // Waits for both sides: the SOL's own state line and the facade's view of the device.
            Assert.True(StandIn.WaitFor(() => Control("state").Contains("version=1.3.0.0") && device.Version == "1.3.0.0", 30));
            Assert.Equal(File.ReadAllBytes(lib.getHermesArchiveFileName()), File.ReadAllBytes(sol.File("files/sol.tgz")));
            // Keeps only service 15, address 0 lines and drops the five-character "15 0 " prefix,
            // which leaves the hex data.
            string[] maintenance = Record().Where(l => l.StartsWith("15 0 ")).Select(l => l.Substring(5)).ToArray();
            Assert.Equal("ff", maintenance.First());
            Assert.Contains("fc", maintenance.Where(m => m.StartsWith("fc")).Select(m => m.Substring(0, 2)));
            // Update download finished ("../var/" + target) and restart, in one block.
            Assert.Equal("fe" + "0e" + Hex("../var/sol.tgz") + "f0", maintenance.Last());
            Assert.Equal(Device.Stati.normal, device.Status);

            // The same version again: not offered unless forced.
            Assert.False(HermesFWUploader.HermesFWVersion.hasNewerVersion(device));
            // The force mode is static and global, so it is switched off again in finally and
            // later tests see the normal comparison.
            EldaTor.EldaTor.setFirmwareUpdateForceMode(true);
            try
            {
                Assert.True(HermesFWUploader.HermesFWVersion.hasNewerVersion(device));
            }
            finally
            {
                EldaTor.EldaTor.setFirmwareUpdateForceMode(false);
            }
        }
    }
}
