using System.Collections.Generic;
using System.IO;
using System.Linq;
using EldaTor;
using DirectoryEntry = GALVONIA.WelraNor.Hermes.FileIO.DirectoryEntry;
using Xunit;

namespace Tests.Sol
{
    public class FileTests : Sol
    {
        public FileTests() : base(7005, 25105)
        {
        }

        [Fact]
        public void FilesGoUpAndDownAreListedAndASilentSolEndsTheDownload()
        {
            // The byte values wrap modulo 256, e.g. i = 40 gives 280, which is stored as 24, so
            // the content varies across the whole file.
            byte[] picture = Enumerable.Range(0, 600).Select(i => (byte)(i * 7)).ToArray();
            List<int> progress = new List<int>();
            // The facade's event is shared by all its devices, so only this fixture's device is
            // recorded, reading its Progress at the moment of each event.
            EldaTor.EldaTor.ProgressChanged onProgress = (s, e) => { if (e.device == device) progress.Add(device.Progress); };
            lib.ProgressChangedEvent += onProgress;
            new FileUploader(device, new MemoryStream(picture), "res/images/pic.png").start();
            new SimpleFileUploader(lib, device, new MemoryStream(new byte[] { 1, 2, 3 }), "res/images/small.bin").start();
            // The length check keeps a pic.png that exists with fewer than 600 bytes from passing,
            // and the status check waits for the device to return to normal.
            Assert.True(StandIn.WaitFor(() => device.Status == Device.Stati.normal && File.Exists(sol.File("files/res/images/pic.png"))
                && File.ReadAllBytes(sol.File("files/res/images/pic.png")).Length == 600, 20));
            // Unsubscribed before asserting, so the recorded list no longer changes.
            lib.ProgressChangedEvent -= onProgress;
            // Exactly these values in this order and ending at 0; an extra or repeated event fails
            // the test.
            Assert.Equal(new[] { 38, 76, 0 }, progress);
            Assert.Equal(picture, File.ReadAllBytes(sol.File("files/res/images/pic.png")));
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(sol.File("files/res/images/small.bin")));

            List<byte> downloaded = null;
            FileDownloader download = new FileDownloader(device, "res/images/pic.png");
            download.Done += (o, e) => downloaded = e.Args;
            download.start();
            Assert.True(StandIn.WaitFor(() => downloaded != null, 10));
            Assert.Equal(picture, downloaded);

            List<DirectoryEntry> entries = null;
            LS ls = new LS(device, "res/images");
            ls.Done += (o, e) => entries = e.Args;
            ls.start();
            Assert.True(StandIn.WaitFor(() => entries != null, 10));
            // Names with sizes are sorted first, because the listing's order is not asserted.
            Assert.Equal(new[] { "pic.png 600", "small.bin 3" }, entries.Select(e => e.Name + " " + e.Size).OrderBy(n => n));

            Assert.StartsWith("ok", Control("mute"));
            string reason = null;
            download = new FileDownloader(device, "res/images/pic.png");
            download.NoResponse += (o, e) => reason = e.Args;
            download.start();
            Assert.True(StandIn.WaitFor(() => reason != null, 10));
            Assert.Equal("no response in 3000 ms", reason);
        }

        [Fact]
        public void ASimpleUploadWritesTheWholeFile()
        {
            byte[] data = Enumerable.Range(0, 600).Select(i => (byte)(i * 3)).ToArray();
            new SimpleFileUploader(lib, device, new MemoryStream(data), "res/images/big.bin").start();
            // Waits for at least the full length, then the next assertion compares every byte.
            Assert.True(StandIn.WaitFor(() => File.Exists(sol.File("files/res/images/big.bin"))
                && File.ReadAllBytes(sol.File("files/res/images/big.bin")).Length >= data.Length, 10));
            Assert.Equal(data, File.ReadAllBytes(sol.File("files/res/images/big.bin")));
        }
    }
}
