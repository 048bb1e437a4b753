using System.Collections.Generic;
using Eltalor;
using Eltalor.IO.Devices;
using Eltalor.IO.Ports;
using Xunit;

namespace Tests.IO
{
    /// <summary>B2019Device against the antenna tuner stand-in.</summary>
    public class TunerTests : System.IDisposable
    {
        const string Link = "/dev/ttyUSB99";
        readonly StandIn tuner = new StandIn("tuner.py", Link, log: true);
        readonly EltalorSerialPort port = StandIn.Open(Link);

        public void Dispose()
        {
            port.Close();
            port.Dispose();
            tuner.Dispose();
        }

        [Fact]
        public void CommandsGoOutAsKeysAndLinesComeBackTyped()
        {
            var device = new B2019Device { Port = port };
            var lines = new List<string>();
            device._2019Receive += (s, type, data) => { lock (lines) lines.Add(type + " " + new List<byte>(data).ToAscii()); };

            device.SetInductor(10, true);
            device.SetInductor(3, true);
            device.SetInductor(10, false);
            device.SetInductor(14, true);
            device.SetPreamp(true);
            device.SetPad(false);
            device.SetImpedence(Impedance.One2Four);
            device.ExecuteFunction(Function.Tune);
            device.Refresh();

            // Only three typed lines are expected back for nine calls, so the test waits for
            // exactly that count before checking the log.
            Assert.True(StandIn.Until(() => { lock (lines) return lines.Count == 3; }));
            Assert.Equal("03)]aPQT\n", tuner.LogText);
            lock (lines)
                Assert.Equal(new[] { "Unknown T OK", "Current 012C", "LineState 000000010000000011111111" }, lines);
            // GetLastCurrent reports the value from the Current line, where hex 012C is 300.
            Assert.Equal(300, device.GetLastCurrent());
        }
    }
}
