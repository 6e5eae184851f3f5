/*
 * Tests helpers of the AlroVo library: subnet mask and address checks, the accepted host port
 * range, reading a little-endian word, and a one-shot timer callback that can be cancelled. The
 * address checks reuse the mask returned by the first valid mask check.
 */
using System.Net;
using System.Threading;
using AlroVo;
using Xunit;

namespace Tests.AllaVik
{
    public class LibraryTests
    {
        [Fact]
        public void IPHelperChecksAddressesAgainstTheSubnet()
        {
            IPAddress mask;
            Assert.Equal(SubnetMaskValidity.Okay, IPHelper.CheckSubnetMask("255.255.255.0", out mask));
            Assert.Equal(SubnetMaskValidity.InvalidSubnetMask, IPHelper.CheckSubnetMask("255.0.255.0", out IPAddress gap));
            Assert.Null(gap);
            Assert.Equal(SubnetMaskValidity.InvalidIPAddress, IPHelper.CheckSubnetMask("mask", out gap));

            Assert.Equal(IPAddressValidity.Okay, IPHelper.CheckIpAddress("192.168.1.20", mask));
            Assert.Equal(IPAddressValidity.EqualsNetworkAddress, IPHelper.CheckIpAddress("192.168.1.0", mask));
            Assert.Equal(IPAddressValidity.EqualsBroadcastAddress, IPHelper.CheckIpAddress("192.168.1.255", mask));
            Assert.Equal(IPAddressValidity.IsReservedAddress, IPHelper.CheckIpAddress("127.0.0.1", mask));
            Assert.Equal(IPAddressValidity.InvalidIPAddress, IPHelper.CheckIpAddress("1.2.3.400", mask));
        }

        [Fact]
        public void HostPortAcceptsOnlyItsRange()
        {
            Assert.True(HostPort.CheckValidity(HostPort.DefaultGalvoniaHostPort));
            Assert.False(HostPort.CheckValidity(0));
            Assert.False(HostPort.CheckValidity(65535));
        }

        [Fact]
        public void OmanUtilitiesReadsALittleEndianWord()
        {
            // The bytes from offset 1 are 0x34 then 0x12, and reading the low byte first gives
            // 0x1234.
            Assert.Equal(0x1234, new OmanUtilities().GetWord(new byte[] { 0, 0x34, 0x12 }, 1));
        }

        private class TimerUser : IOmanTimerUser
        {
            public int Calls;
            public int Arg;
            public string LogId { get { return "test"; } }
            public void OmanTimerElapsed(int callbackArg) { Arg = callbackArg; Calls++; }
        }

        [Fact]
        public void OmanTimerCallsBackOnceAndStopWatchingCancels()
        {
            TimerUser user = new TimerUser();
            OmanTimer.Watch(user, 50, 7);
            Assert.True(StandIn.WaitFor(() => user.Calls == 1, 5));
            Assert.Equal(7, user.Arg);
            // This second watch is stopped before its 300 ms pass, and the 600 ms sleep shows that
            // no second callback arrives.
            OmanTimer.Watch(user, 300);
            Assert.True(OmanTimer.StopWatching(user));
            Thread.Sleep(600);
            Assert.Equal(1, user.Calls);
        }
    }
}
