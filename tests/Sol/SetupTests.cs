/*
 * Reads and writes a SOL's setup with the window open; the base Sol constructor, called with
 * withWindow true, opens the window, connects and selects the SOL. The first test reads the setup
 * values through the facade, then writes a changed setting set and checks the file the SOL stores.
 * The second test reads through the window's buttons, mutes the SOL, and checks that the status
 * read and the setup read each show their own timeout text once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using EldaTor;
using Xunit;

namespace Tests.Sol
{
    public class SetupTests : Sol
    {
        /// <summary>
        /// No extra arguments, and a host port of 0 keeps the listen port from App.config.
        /// </summary>
        public SetupTests() : base(7004, 25104, "", 0, true)
        {
        }

        [Fact]
        public void TheSetupIsReadAndTheChangedFileWrittenBeforeARestart()
        {
            bool read = false;
            // The callback only sets a flag, and the values are read from the device properties
            // once the wait succeeds.
            device.requestFHermesSetup2((o, e) => read = true);
            Assert.True(StandIn.WaitFor(() => read, 10));
            Assert.Equal("127.0.0.1", device.IpAddress.Value);
            Assert.Equal("255.0.0.0", device.SubnetMask.Value);
            Assert.Equal("11", device.Channel.Value);
            Assert.Equal("sol7004", device.Hostname.Value);
            Assert.Equal("no", device.DHCP.Value);
            Assert.Equal(25100, device.Port.Value);

            var settings = new Dictionary<string, string> { { "ip-address", "127.0.0.1" }, { "Hostname", "till-2" }, { "DHCP", "yes" }, { "Port", "25100" } };
            device.writeHermesSetup(settings);
            // Waits for a "15 0 f0" block, which must arrive before the written file is checked.
            Assert.True(StandIn.WaitFor(() => Record().Contains("15 0 f0"), 20));
            // The expected file text lists the settings in the order they were added to the
            // dictionary, one key=value line each.
            Assert.Equal("ip-address=127.0.0.1\nHostname=till-2\nDHCP=yes\nPort=25100\n", File.ReadAllText(sol.File("files/system/hermes_setup.ini")));
            Assert.Equal(Device.Stati.normal, device.Status);
        }

        [Fact]
        public void ASilentSolsSetupReadShowsTheTimeoutAsStatusDoes()
        {
            Tests.Radio.NetworkTests.Click(window, "Read setup");
            Assert.True(StandIn.WaitFor(() => Shown().Contains("Hostname=sol7004"), 10));
            List<string> shown = new List<string>();
            // The handler is added on the UI thread, and shown is read back through Invoke below,
            // so the list is only touched on that thread.
            window.Invoke(new MethodInvoker(() => window.textBox.TextChanged += (s, e) => shown.Add(window.textBox.Text)));

            // After "mute" the SOL stops answering, so both requests below can only end in a
            // timeout.
            Assert.StartsWith("ok", Control("mute"));
            Tests.Radio.NetworkTests.Click(window, "Status");
            Assert.True(StandIn.WaitFor(() => Shown().SequenceEqual(new[] { "timeout=No response after 3000 ms" }), 10));
            Tests.Radio.NetworkTests.Click(window, "Read setup");
            // The two timeout texts differ, so each one shows which request produced it.
            Assert.True(StandIn.WaitFor(() => Shown().SequenceEqual(new[] { "timeout=no response in 3000 ms" }), 10), string.Join("|", Shown()));
            // The finished setup read's watchdog handler is gone: neither timeout shows the first read's again.
            Thread.Sleep(500);
            // Exactly two entries, one per timeout, prove that no handler from the first read
            // wrote again.
            Assert.Equal(new[] { "timeout=No response after 3000 ms", "timeout=no response in 3000 ms" }, (string[])window.Invoke(new Func<string[]>(shown.ToArray)));
            Assert.Equal(Device.Stati.normal, device.Status);
        }
    }
}
