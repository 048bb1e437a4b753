/*
 * Exercises two routes to a scripted GPIB adapter on one serial link. ProLogixGPIB adds the
 * adapter's ++ commands itself, while with a plain SerialDevice the test writes those commands by
 * hand. The adapter logs every line it receives, so the first test can compare the full command
 * sequence. The second test checks replies, line reading and the timeout notice.
 */
using System.Collections.Generic;
using Eltalor;
using Eltalor.IO;
using Eltalor.IO.Devices;
using Eltalor.IO.Ports;
using Xunit;

namespace Tests.IO
{
    /// <summary>ProLogixGPIB and SerialDevice against the GPIB adapter stand-in.</summary>
    public class GpibTests : System.IDisposable
    {
        const string Link = "/dev/ttyUSB98";
        const string Idn = "STANDIN,GPIB INSTRUMENT,0,1.0";
        /// <summary>
        /// xUnit builds this class once per test and calls Dispose after it, so each test gets a
        /// fresh adapter and log file.
        /// </summary>
        readonly StandIn adapter = new StandIn("gpib.py", Link, log: true);

        public void Dispose() { adapter.Dispose(); }

        [Fact]
        public void ProLogixPortDrivesTheAdapter()
        {
            // The 5 before the colon is the instrument address, which appears as ++addr 5 in the
            // log.
            var gpib = new ProLogixGPIB("5:" + Link);
            var received = StandIn.Received(gpib);
            try
            {
                Assert.True(gpib.Open());
                gpib.Write("*IDN?");
                Assert.True(StandIn.Until(() => received() == Idn + "\n"));
                gpib.Write("VOLT 2.5");
                gpib.Write("VOLT?");
                Assert.True(StandIn.Until(() => received() == Idn + "\n2.5\n"));
                gpib.EOS = ProLogixGPIB.EOSType.LF;
                gpib.UseEOI = false;
                gpib.Reset();
                gpib.Write("VOLT?");
                gpib.IOCtrl(GPIBPort.MSG_CLEAR, null);
                Assert.True(StandIn.Until(() => received().EndsWith("2.5\n0\n")));
                // Only lines ending in ? are followed by ++read eoi. Setting EOS to LF sends ++eos
                // 2, turning UseEOI off sends ++eoi 0, Reset sends *rst and MSG_CLEAR sends ++clr.
                string log = "++addr 5\n++clr\n*IDN?\n++read eoi\nVOLT 2.5\nVOLT?\n++read eoi\n"
                    + "++eos 2\n++eoi 0\n*rst\nVOLT?\n++read eoi\n++clr\n";
                Assert.True(StandIn.Until(() => adapter.LogText == log), adapter.LogText);
            }
            finally { gpib.Close(); gpib.Dispose(); }
        }

        [Fact]
        public void SerialDeviceQueriesReadsLinesAndReportsSilence()
        {
            var port = StandIn.Open(Link);
            var device = new SerialDevice { Port = port };
            device.QueryTimeout = 5000;
            device.InterTimeout = 500;
            var notices = new List<Notice>();
            device.Message += (s, n) => { lock (notices) notices.Add(n); };
            try
            {
                // WriteLine sends VOLT 7 without reading. Query returns the identity only because
                // ++read eoi is part of the text it sends.
                device.WriteLine("VOLT 7");
                Assert.Equal(Idn + "\n", device.Query("*IDN?\r++read eoi\r"));

                device.ReadTerminator = LineEnd.LF;
                device.Write("VOLT?\r++read eoi\r");
                // ReadLine is polled because the reply may not have arrived yet, and the failure
                // message shows the last line read.
                Assert.True(StandIn.Until(() => device.ReadLine() == "7"), device.ReadLine());
                Assert.Equal(LineEnd.LF, device.ReadTerminator);

                device.InterTimeout = 0;
                device.QueryTimeout = 300;
                // Without ++read eoi and with a 300 ms timeout, the query returns an empty string
                // and raises exactly one Failure notice.
                Assert.Equal("", device.Query("*IDN?\r"));
                lock (notices)
                {
                    Notice notice = Assert.Single(notices);
                    Assert.Equal("Timeout waiting for response.", notice.Message);
                    Assert.Equal(NoticeGroup.Failure, notice.Group);
                }
            }
            finally { device.Dispose(); port.Close(); port.Dispose(); }
        }
    }
}
