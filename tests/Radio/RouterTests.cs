/*
 * Drives the router tools of the shared EldaTor instance against the NetworkTests harness: each
 * test first connects a single router with serial 60000, then sets the RF channel, reads the ID
 * code, downloads a licence key, uses the window's buttons or runs the cable test. Three library
 * events append text lines to one list, and the tests assert on the order of those lines as well
 * as on the telegrams the network recorded for the router. The handlers are added in the
 * constructor and removed in Dispose before the network is disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using EldaTor;
using Galvonia.DordaDex.GUI;
using Xunit;

namespace Tests.Radio
{
    /// <summary>
    /// Router tools through the EldaTor facade against the radio-network stand-in: RF channel,
    /// licence key download, ID code, demo mode, LED and the cable test.
    /// </summary>
    public class RouterTests : IDisposable
    {
        /// <summary>
        /// Disposed last in Dispose, after the event handlers have been removed.
        /// </summary>
        private readonly NetworkTests net = new NetworkTests { Link = "/dev/ttyS59" };
        private readonly EldaTor.EldaTor lib = LibManager.getEldaTorInstance();
        /// <summary>
        /// Filled from event handlers that can run on other threads, so every read and write,
        /// including the assertions on its order, is done under a lock on the list itself.
        /// </summary>
        private readonly List<string> states = new List<string>();
        private DeviceRouter router;

        public RouterTests()
        {
            // Each handler added here is removed in Dispose, so lib keeps none of this object's
            // methods once the test is over.
            lib.StateChangedEvent += StateChanged;
            lib.DeviceUpdatedEvent += Updated;
            lib.CableTestFinishedEvent += CableTestFinished;
        }

        public void Dispose()
        {
            lib.StateChangedEvent -= StateChanged;
            lib.DeviceUpdatedEvent -= Updated;
            lib.CableTestFinishedEvent -= CableTestFinished;
            net.Dispose();
        }

        private void StateChanged(object sender, DeviceEventArgs e)
        {
            lock (states)
                states.Add(e.device.Serialnumber + " " + e.device.Status);
        }

        private void Updated(object sender, DeviceEventArgs e)
        {
            lock (states)
                states.Add("updated " + e.device.Serialnumber);
        }

        private void CableTestFinished(object sender, EventArgs e)
        {
            lock (states)
                states.Add("cable test finished " + ((Device)sender).Serialnumber);
        }

        /// <summary>Connects with the router alone and waits until it is back to normal after its version.</summary>
        private void ConnectRouter()
        {
            net.Connect("--device OMB:50000 --off");
            // Both checks are needed: the router can be listed while its status is not yet normal,
            // and the cast below expects the router to be there.
            Assert.True(StandIn.WaitFor(() => lib.router4serial(60000) != null && lib.router4serial(60000).Status == Device.Stati.normal, 20));
            router = (DeviceRouter)lib.router4serial(60000);
        }

        private bool Seen(string line)
        {
            lock (states)
                return states.Contains(line);
        }

        private bool Received(string line)
        {
            // Matches only the end of each line that was recorded for serial 60000, so a line
            // passes whatever prefix it carries.
            return net.Record(60000).Any(l => l.EndsWith(line));
        }

        [Fact]
        public void TheRouterSwitchesToAnAvailableChannelAndShowsItBackInNormalState()
        {
            List<Channel> channels = lib.getAvailableChannels();
            // Range(5, 61) means channels 5 through 65 in ascending order, and 37 of those 61 are
            // not allowed in the EU, which leaves 24 that are.
            Assert.Equal(Enumerable.Range(5, 61), channels.Select(c => c.ChannelNumber));
            Assert.Equal(37, channels.Count(c => !c.ChannelAllowedWithinEuropeanUnion));
            Assert.True(channels.Single(c => c.ChannelNumber == 42).ChannelAllowedWithinEuropeanUnion);
            ConnectRouter();

            lib.tryToSetRFChannelNumber(router, 42);
            // The second argument is only shown when the wait fails, so a failure reports the
            // status and channel the router ended with.
            Assert.True(StandIn.WaitFor(() => router.Status == Device.Stati.normal && router.Channel == 42, 10), router.Status + " " + router.Channel);
            Assert.True(Received(" 70 012a") && Received(" 70 83"));
            // The list is cut at the first updating entry and Distinct merges repeats, so an
            // updating status reported several times still counts as one step before normal.
            lock (states)
                Assert.Equal(new[] { "60000 rfchannelnumber_updating", "60000 normal" }, states.Skip(states.IndexOf("60000 rfchannelnumber_updating")).Distinct());
        }

        [Fact]
        public void ALicenceDownloadEndsWithTheIdCodeAndTheRouterBackInNormalState()
        {
            ConnectRouter();
            // Both handlers are added after ConnectRouter, so the lines they append can only come
            // from the calls below.
            router.IDCodeAvailableEvent += (s, e) => { lock (states) states.Add("id code"); };
            router.LicenseUpdated += (s, e) => { lock (states) states.Add("licence"); };

            // demo mode on, LED 2, then the ID code shows the demo flag, the id and the children
            router.setDemoMode(true);
            router.setLED(2);
            router.requestIDCode();
            Assert.True(StandIn.WaitFor(() => Seen("id code"), 10));
            Assert.True(Received(" 70 0f0000") && Received(" 70 110200"));
            Assert.True(router.isDemoMode());
            Assert.Equal(94, router.DemoTime);
            Assert.Equal(16, router.MaxNumberOfChildDevices);
            // Each character of "000000060000" becomes its ASCII code as two hex digits, so '0'
            // gives "30" and '6' gives "36", 24 digits in all.
            Assert.Equal(string.Concat("000000060000".Select(c => ((int)c).ToString("X2"))), router.InternalId);

            // whatever the key holds, its first eight bytes go out pairwise swapped
            router.LicenseKey = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 };
            // The key {1,…,8} is expected to arrive ending in 02 01 04 03 06 05 08 07.
            router.downloadLicenceKey();
            // This is checked as soon as the call returns, so the status must switch to
            // license_updating before downloadLicenceKey returns.
            Assert.Equal(Device.Stati.license_updating, router.Status);
            Assert.True(StandIn.WaitFor(() => router.Status == Device.Stati.normal && Seen("updated 60000"), 10));
            Assert.True(Received(" 70 0e0201040306050807"));
            // The expected sequence starts at the first "id code", which means the download
            // triggers a second ID code read before the status returns to normal.
            lock (states)
                Assert.Equal(new[] { "id code", "60000 license_updating", "id code", "60000 normal", "licence", "updated 60000" }, states.Skip(states.IndexOf("id code")));
        }

        [Fact]
        public void TheWindowShowsTheDemoModeAndTheEuChannelsAndSetsTheLedItShows()
        {
            MainForm form = NetworkTests.Open(lib);
            try
            {
                // The item text is read on the UI thread through OnUi, because the list belongs to
                // the form.
                Assert.Equal(new[] { "41 (not EU)", "42 (EU)" }, NetworkTests.OnUi(form, () => form.channelBox.Items.Cast<Channel>().Where(c => c.ChannelNumber == 41 || c.ChannelNumber == 42).Select(c => form.channelBox.GetItemText(c)).ToArray()));
                ConnectRouter();
                Assert.True(StandIn.WaitFor(() => NetworkTests.Row(form, 60000).Length > 0, 10));
                NetworkTests.Select(form, 60000);

                // typed into the box, not confirmed with Enter
                NetworkTests.OnUi(form, () => form.ledBox.Text = "3");
                // With setLED(2) above the recorded telegram was " 70 110200", and here it must be
                // " 70 110300", so the button sends the box's text even though Enter was not
                // pressed.
                NetworkTests.Click(form, "Set LED");
                NetworkTests.Click(form, "Demo on");
                NetworkTests.Click(form, "Request ID code");
                Assert.True(StandIn.WaitFor(() => NetworkTests.Row(form, 60000).Contains("on, time 94"), 10), string.Join(" ", NetworkTests.Row(form, 60000)) + ": " + NetworkTests.OnUi(form, () => form.stateLabel.Text));
                Assert.True(Received(" 70 110300"), string.Join("\n", net.Record(60000)));
            }
            finally
            {
                // Done in finally and through Invoke so the form is closed on its own thread even
                // when an assertion fails.
                form.Invoke(new MethodInvoker(form.Close));
            }
        }

        [Fact]
        public void TheCableTestAsksForTheIdCodeTenTimesMoreThenFinishes()
        {
            ConnectRouter();
            lib.cableTest();
            // Read straight after cableTest returns, so the switch to cabletesting must happen
            // synchronously.
            Assert.Equal(Device.Stati.cabletesting, router.Status);
            Assert.True(StandIn.WaitFor(() => Seen("cable test finished 60000"), 20));
            // The count covers every line recorded for the router, including any sent before the
            // cable test started.
            Assert.Equal(11, net.Record(60000).Count(l => l.EndsWith(" 70 84")));
            Assert.Equal(Device.Stati.normal, router.Status);
            Assert.Equal(0, router.Progress);
        }
    }
}
