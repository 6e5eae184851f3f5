using System.Linq;
using EldaTor;
using Xunit;

namespace Tests.Sol
{
    public class PowerOnTests : Sol
    {
        public PowerOnTests() : base(7001, 25101, "--version 1.2.0.0")
        {
        }

        [Fact]
        public void ASolAppearsWithItsHomeScreenTakesMessagesAndDisappearsWhenOff()
        {
            Assert.Equal(Device.DeviceType.HERMES, device.Devicetype);
            Assert.Equal(7001, device.Serialnumber);
            Assert.Equal("1.2.0.0", device.Version);
            Assert.True(device.isConnectedViaIP());
            Assert.Contains(device, lib.getDevices());
            Assert.True(StandIn.WaitFor(() => Record().Any(l => l.StartsWith("2 ") && l.Contains(Hex("Welcome to DordaDex"))), 10));

            lib.sendMessage2SolDevice(7001, "Hello SOL");
            Assert.True(StandIn.WaitFor(() => Record().Any(l => l.StartsWith("2 ") && l.Contains(Hex("Hello SOL"))), 10));
            device.Status = Device.Stati.requesting_status;
            Assert.True(StandIn.WaitFor(() => Record().Any(l => l.StartsWith("2 ") && l.Contains(Hex("State: requesting_status"))), 10));

            Assert.StartsWith("ok", Control("off"));
            Assert.True(StandIn.WaitFor(() => { lock (disappeared) return disappeared.Contains(device); }, 10));
        }
    }
}
