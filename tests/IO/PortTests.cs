/*
 * Runs EltalorSerialPort against a loopback plug that echoes bytes back. It covers parsing the
 * port string, open, write and receive, reopening with new settings and the open-state events. It
 * then checks the text form of serial settings and the order of the port list.
 */
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using Eltalor;
using Eltalor.IO.Ports;
using Xunit;

namespace Tests.IO
{
    /// <summary>Port strings, the port lifecycle and the serial port, on a loopback plug.</summary>
    public class PortTests : System.IDisposable
    {
        const string Link = "/dev/ttyUSB95";
        readonly StandIn plug = new StandIn("loopback.py", Link);

        public void Dispose() { plug.Dispose(); }

        [Fact]
        public void SerialPortOpensWritesReceivesAndReopens()
        {
            // In the short form the address comes before the semicolon and the port settings after
            // it.
            var port = new EltalorSerialPort(Link + ";" + Link + ",19200");
            Assert.Equal(Link, port.Address);
            Assert.Equal(19200, port.BaudRate);
            var states = new List<bool>();
            port.IsOpenChanged += (s, open) => states.Add(open);
            var received = StandIn.Received(port);
            try
            {
                Assert.True(port.Open());
                Assert.Equal(4, port.Write("ping".ToBytesAscii(), 0, 4));
                Assert.True(StandIn.Until(() => received() == "ping"));
                // Open with new settings on an open port closes and reopens it, adding false then
                // true to states. Configure changes the rate without either event, so Close adds
                // the final false.
                Assert.True(port.Open("Addr=" + Link + ";Port=" + Link + ",9600"));
                Assert.Equal(9600, port.BaudRate);
                Assert.True(port.IsAlive);
                port.Configure("Port=" + Link + ",19200");
                Assert.Equal(19200, port.BaudRate);
                Assert.True(port.IsAlive);
            }
            finally { port.Close(); port.Dispose(); }
            Assert.Equal(new[] { true, false, true, false }, states);
        }

        [Fact]
        public void SettingsRoundTripAndPortsAreListedByNumber()
        {
            var port = new EltalorSerialPort("Addr=" + Link + ";Port=" + Link + ",4800,7,Even,2,Rts");
            // sp is the port's inner SerialPort. Feeding its text back through SerializeFromString
            // must reproduce the same text.
            string text = EltalorSerialPort.SerializeToString(port.sp);
            Assert.Equal(Link + ",4800,7,Event,2,Rts", text);
            var copy = new SerialPort();
            EltalorSerialPort.SerializeFromString(copy, text);
            Assert.Equal(text, EltalorSerialPort.SerializeToString(copy));

            EltalorSerialPort[] ports = EltalorSerialPort.GetAvailablePorts();
            Assert.Contains(Link, ports.Select(p => p.Address));
            // The trailing number of each address is compared as a number, so ttyUSB9 must come
            // before ttyUSB10.
            int[] numbers = ports.Select(p => int.Parse(StringExtender.NumberSplit(p.Address).Last())).ToArray();
            Assert.Equal(numbers.OrderBy(n => n), numbers);
        }
    }
}
