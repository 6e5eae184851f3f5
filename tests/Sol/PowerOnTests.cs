using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using EldaTor;
using Galvonia.DordaDex.GUI;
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

    /// <summary>
    /// Two SOLs that power on at the same moment at a DordaDex that has just started: each round in an application
    /// domain of its own, so the driver's registries are as empty as at start, with both stand-ins kept off until
    /// DordaDex listens, then switched on together; then a status request each, whose answers must reach the devices
    /// the SOLs powered on as (no second row). A clash there shows in about three rounds of four: five rounds.
    /// </summary>
    public class TwoSolsTests
    {
        [Fact]
        public void BothAppearWithTheirHomeScreensAndVersions()
        {
            for (int round = 0; round < 5; round++)
            {
                AppDomain fresh = AppDomain.CreateDomain("DordaDex", null, AppDomain.CurrentDomain.SetupInformation);
                try
                {
                    string[] listed = ((Start)fresh.CreateInstanceAndUnwrap(typeof(Start).Assembly.FullName, typeof(Start).FullName)).Run();
                    Assert.Equal(new[] { "7007 HERMES 1.2.0.7 IP Welcome", "7008 HERMES 1.2.0.8 IP Welcome" }, listed);
                }
                finally
                {
                    AppDomain.Unload(fresh);
                }
            }
        }

        private class Start : MarshalByRefObject
        {
            /// <summary>DordaDex's list once both powered on: serial, type, version, connection, and whether the SOL got SolHome's welcome.</summary>
            public string[] Run()
            {
                EldaTor.EldaTor lib = Program.Setup();
                int[] controls = { 25107, 25108 };
                StandIn[] sols = controls.Select(c => new StandIn("sol/sol.py", "--serial " + (c - 18100) + " --control " + c + " --version 1.2.0." + (c - 25100)
                    + " --host-port " + EldaTor.EldaTor._appSettings["HermesListenPort"] + " --folder files --record record.txt")).ToArray();
                Func<int, bool> welcomed = i => Sol.Record(sols[i]).Any(l => l.StartsWith("2 ") && l.Contains(Sol.Hex("Welcome to DordaDex")));
                try
                {
                    Assert.All(controls, c => Assert.StartsWith("ok", Sol.Control(c, "off")));
                    // the stand-ins' hello loop ends within 1.5 s
                    Thread.Sleep(2000);
                    // left to the domain's unload, not disposed: the unshown window updates its list on the drivers' threads, which a Dispose would race
                    MainForm form = new MainForm(lib, new ServicePackageVersion());
                    form.Connect(EldaTor.EldaTor.NULLCOMPORT);
                    TcpClient[] channels = controls.Select(c => new TcpClient("127.0.0.1", c)).ToArray();
                    foreach (TcpClient channel in channels)
                        channel.GetStream().Write(Encoding.ASCII.GetBytes("on\n"), 0, 3);
                    StandIn.WaitFor(() => lib.getDevices().Count(d => d.Version != null) == 2 && welcomed(0) && welcomed(1), 20);
                    foreach (TcpClient channel in channels)
                        channel.Close();
                    // a request each, whose answers the device repository hands to the devices it made
                    int answered = 0;
                    foreach (Device dev in lib.getDevices().ToArray())
                        dev.requestHermesStatus2((o, e) => Interlocked.Increment(ref answered));
                    StandIn.WaitFor(() => answered == 2, 10);
                    // what the window lists (read from the facade: the window is not shown, so it rebuilds its list on the drivers' threads)
                    return lib.getDevices().Select(d => string.Join(" ", d.Serialnumber, d.Devicetype, d.Version, d.ConnectionType,
                        welcomed(d.Serialnumber - 7007) ? "Welcome" : "-")).OrderBy(l => l).ToArray();
                }
                finally
                {
                    lib.disconnectFromOmanNetwork();
                    foreach (StandIn sol in sols)
                        sol.Dispose();
                }
            }
        }
    }
}
