using System;
using System.Linq;
using System.Windows.Forms;
using Eltalor.IO;
using Eltalor.IO.Ports;
using Eltalor.Windows;
using Xunit;

namespace Tests.IO
{
    /// <summary>Registering port types, hot-plug discovery and creating ports from strings.</summary>
    [Collection("Gui")]
    public class PortManagerTests
    {
        const string Link = "/dev/ttyUSB96";

        [Fact]
        public void DiscoveryFollowsPortsThatComeAndGo()
        {
            var pump = new TimerEventPump(true);
            var manager = new PortManager(pump);
            int changes = 0;
            manager.PortsChanged += (s, e) => changes++;
            Func<PortManager.PortItem> item = () => manager.Items.FirstOrDefault(i => i.Name == "[Serial] " + Link);
            try
            {
                manager.Register("Serial", typeof(EltalorSerialPort), EltalorSerialPort.GetAvailablePorts);
                Assert.Null(item());
                using (new StandIn("loopback.py", Link))
                {
                    // Application.DoEvents between polls lets the pump's timer tick on the test
                    // thread.
                    Assert.True(StandIn.Until(() => item() != null, Application.DoEvents));
                    // Create returns the same object that discovery listed, reconfigured to 19200.
                    // The next string, without the Addr= and Port= keys, reuses it again at 4800.
                    Port port = manager.Create("[Serial] Addr=" + Link + ";Port=" + Link + ",19200");
                    Assert.Same(item().Port, port);
                    Assert.Equal(19200, ((EltalorSerialPort)port).BaudRate);
                    Assert.Same(port, manager.Create("[Serial] " + Link + ";" + Link + ",4800,8,None,1,None"));
                    Assert.Equal(4800, ((EltalorSerialPort)port).BaudRate);
                    Assert.Equal("[Serial] " + Link, item().ToString());
                    // Resetting the counter here means the check below counts only changes caused
                    // by removing the link.
                    changes = 0;
                }
                Assert.True(StandIn.Until(() => !item().Port.IsAvailable, Application.DoEvents));
                // A port that is no longer available keeps its item, but the item shows an n/a
                // suffix and the port can no longer be opened.
                Assert.Equal("[Serial] " + Link + " - n/a", item().ToString());
                Assert.True(changes > 0);
                Assert.False(item().Port.Open());
            }
            finally { pump.Dispose(); }
        }

        [Fact]
        public void CreateMakesNewPortsAndRefusesBadStrings()
        {
            // With no pump and a null lister nothing is discovered, so Create has to make the port
            // itself. The indexer then finds it by name.
            var manager = new PortManager(null);
            manager.Register("Serial", typeof(EltalorSerialPort), null);
            var port = (EltalorSerialPort)manager.Create("[Serial] " + Link + ";" + Link + ",4800");
            Assert.Equal(4800, port.BaudRate);
            Assert.Same(port, manager["[Serial] " + Link]);

            // Covers four rejected inputs: an unregistered type in brackets, a string without
            // brackets, a serial port with Addr= but no Port= key, and a GPIB address without the
            // number and colon used in ProLogixGPIB("5:" + Link).
            Assert.Equal("Port 'USB' type not registered.", Assert.Throws<Exception>(() => manager.Create("[USB] " + Link)).Message);
            Assert.Equal("Port parameters parse error.", Assert.Throws<Exception>(() => manager.Create("Serial " + Link)).Message);
            Assert.StartsWith("Parameters parse error", Assert.Throws<Exception>(() => new EltalorSerialPort("Addr=" + Link + ";9600")).Message);
            Assert.StartsWith("Address parse error", Assert.Throws<Exception>(() => new ProLogixGPIB(Link)).Message);
        }
    }
}
