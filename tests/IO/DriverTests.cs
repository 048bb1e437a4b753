/*
 * Checks B2050Device's default timeout and its behaviour on a silent port without any hardware.
 * Then checks the string extension helpers that build fixed-width command fields.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using Eltalor;
using Eltalor.IO;
using Eltalor.IO.Devices;
using Eltalor.IO.Ports;
using Xunit;

namespace Tests.IO
{
    /// <summary>The radio driver's construction and the command string helpers; no device needed.</summary>
    public class DriverTests
    {
        [Fact]
        public void RadioDriverKeepsItsTimeoutUntilAPortIsSet()
        {
            var radio = new B2050Device();
            Assert.Equal(4000, radio.QueryTimeout);
            // This port is never opened, so the clear gets no reply and has to run into the 4000
            // ms default timeout.
            radio.Port = new EltalorSerialPort();
            var notices = new List<string>();
            radio.Message += (s, n) => notices.Add(n.Message);

            var sw = Stopwatch.StartNew();
            // The 20 s wait stops a hung call from stalling the test. The lower bound of 3500 ms
            // lies just under the 4000 ms timeout.
            Assert.True(Task.Run(() => radio.ClearAllChannels()).Wait(20000));
            Assert.InRange(sw.ElapsedMilliseconds, 3500, 20000);
            Assert.Equal(new[] { "Timeout waiting for response." }, notices);
        }

        [Fact]
        public void CommandHelpersCutAndPadFields()
        {
            // Fixed pads or cuts to an exact width, Least only pads and Upto only cuts. The
            // integer Fixed keeps the leading digits, so 12345 at width 3 gives 123.
            Assert.Equal("ab  ", "ab".Fixed(4));
            Assert.Equal("ab00", "ab".Fixed(4, '0'));
            Assert.Equal("cd", "abcdef".Fixed(2, 2));
            Assert.Equal("ef**", "abcdef".Fixed(4, 4, '*'));
            Assert.Equal("007", 7.Fixed(3));
            Assert.Equal("123", 12345.Fixed(3));
            Assert.Equal("ab  ", "ab".Least(4));
            Assert.Equal("abcdef", "abcdef".Least(4));
            Assert.Equal("abc", "abcdef".Upto(3));
            Assert.Equal("", "".Upto(3));
            Assert.Equal(new byte[] { 79, 75, 13 }, "OK\r".Bytes());
        }
    }
}
