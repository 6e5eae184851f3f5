/*
 * Checks status requests: the first returns serial, version and battery matching the constructor's
 * arguments, and after Control("mute") answers "ok" a request still completes but yields only a
 * "timeout" entry.
 */
using System.Collections.Generic;
using EldaTor;
using Xunit;

namespace Tests.Sol
{
    public class StatusTests : Sol
    {
        public StatusTests() : base(7003, 25103, "--version 1.3.0.0")
        {
        }

        private Dictionary<string, string> Request()
        {
            Dictionary<string, string> status = null;
            // status stays null until the callback stores e.Args; WaitFor polls for that every 50
            // ms, up to 10 seconds.
            device.requestHermesStatus2((o, e) => status = e.Args);
            Assert.True(StandIn.WaitFor(() => status != null, 10));
            // The device must report normal even when the map is the timeout entry.
            Assert.Equal(Device.Stati.normal, device.Status);
            return status;
        }

        [Fact]
        public void TheStatusMapArrivesOrTheTimeoutEntry()
        {
            Dictionary<string, string> status = Request();
            Assert.Equal("7003", status["serial"]);
            Assert.Equal("1.3.0.0", status["version"]);
            Assert.Equal("87", status["battery"]);

            Assert.StartsWith("ok", Control("mute"));
            Assert.Equal(new[] { "timeout" }, Request().Keys);
        }
    }
}
