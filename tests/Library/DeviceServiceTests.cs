/*
 * Checks that a SOL's flip-state changes reach the `FlipStateChanged` handler only after the host
 * enabled them; before that, the flip-state control answers with an error.
 */
using System.Collections.Generic;
using System.Linq;
using GALVONIA.WelraNor.Devices.Hermes;
using GALVONIA.WelraNor.Hermes.DeviceService;
using Xunit;

namespace Tests.Library
{
    /// <summary>The Hermes device service of a SOL that powered on over Ethernet: flip-state events.</summary>
    public class DeviceServiceTests : Tests.Sol.Sol
    {
        public DeviceServiceTests() : base(7201, 25201, "", 25200)
        {
        }

        [Fact]
        public void FlipStateEventsReachTheHandlerOnceTheHostEnabledThem()
        {
            SolDevice solDevice = (SolDevice)device.IDevice;
            List<FlipState> states = new List<FlipState>();
            // The handler runs on another thread than the test, hence the lock.
            solDevice.DeviceService.FlipStateChanged += (s, e) => { lock (states) states.Add(e.FlipState); };
            Assert.StartsWith("error", Control("flip-state 1"));

            solDevice.DeviceService.EnableFlipStateEvents();
            device.threadSaveTransmit(solDevice);
            // Flipping starts only once the enable telegram shows in the record.
            Assert.True(StandIn.WaitFor(() => Record().Contains("0 0 03"), 10));
            Assert.StartsWith("ok", Control("flip-state 1"));
            Assert.StartsWith("ok", Control("flip-state 0"));
            Assert.True(StandIn.WaitFor(() => { lock (states) return states.Count == 2; }, 10));
            // The order follows the controls: flip-state 1 gives `INVERTED`, then 0 gives
            // `NORMAL`.
            Assert.Equal(new List<FlipState> { FlipState.INVERTED, FlipState.NORMAL }, states);
        }
    }
}
