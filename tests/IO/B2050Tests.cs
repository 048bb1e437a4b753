using System;
using System.Collections.Generic;
using System.IO;
using Eltalor;
using Eltalor.Data.B2050;
using Eltalor.IO.Devices;
using Eltalor.IO.Ports;
using Tests.Boot;
using Xunit;

namespace Tests.IO
{
    /// <summary>B2050Device, the radio's command mode, against the radio's stand-in (stubs/radio.py).</summary>
    public class B2050Tests : DownloadTest
    {
        const string Link = "/dev/ttyUSB94";

        /// <summary>Runs job on a B2050Device over an opened port to the radio; returns the stopped radio.</summary>
        static Radio Run(Action<B2050Device> job, string options = "")
        {
            using (var radio = new Radio(Link, options))
            {
                var port = StandIn.Open(Link);
                try { job(new B2050Device { Port = port }); }
                finally { port.Close(); port.Dispose(); }
                return radio.Stop();
            }
        }

        [Fact]
        public void ProgrammedChannelsReadBackAsIdfRecords()
        {
            IDFChannel[] read = null;
            var ok = new List<bool>();
            Radio radio = Run(dev =>
            {
                ok.Add(dev.ProgramChannel(9, 2182, 2182, Power.Low, Modulation.USB, Antenna.A1));
                // Channel 9 is cleared right after being programmed, so it is missing from the
                // read-back. The clear still counts in radio.Commands, which puts the channel 5
                // command at index 2.
                dev.ClearAllChannels();
                ok.Add(dev.ProgramChannel(5, 7000, 7100, Power.High, Modulation.LSB, Antenna.A2));
                ok.Add(dev.ProgramChannel(0, 12345678, 8000, Power.Medium, Modulation.FM, Antenna.A1));
                read = dev.GetIDFChannels();
            });
            Assert.Equal(new[] { true, true, true }, ok);
            // Records come back ordered by Id, 0 before 5, although channel 5 was programmed
            // first.
            Assert.Equal(new[] { new IDFChannel { Id = 0, Rx = 12345678, Tx = 8000 },
                new IDFChannel { Id = 5, Rx = 7000, Tx = 7100 } }, read);
            // Ids and frequencies are zero-padded to fixed widths: channel 5 becomes 0005 and 7000
            // becomes 00007000. The channel 0 command below has no such channel field.
            Assert.Equal("PC0005R00007000T00007100ZYSNHHBLL000A2", radio.Commands[2]);
            Assert.Equal("PR12345678T00008000ZYSNHMBFL000A1", radio.Commands[3]);
        }

        [Fact]
        public void PttAndChannelSelectGoOutAsCommands()
        {
            var notices = new List<string>();
            Radio radio = Run(dev =>
            {
                dev.Message += (s, n) => notices.Add(n.Message);
                dev.SetPTT(true);
                dev.SetChannel(12);
                dev.SetPTT(false);
            });
            Assert.Equal(new[] { "XP1", "XC12", "XP0" }, radio.Commands);
            Assert.Empty(notices);
        }

        [Fact]
        public void EepromReadGivesTheRadiosImageAt115200()
        {
            byte[] image = Random(3000, 1), read = null;
            int rate = 0, after = 0;
            Run(dev =>
            {
                var port = (EltalorSerialPort)dev.Port;
                // The progress callback samples the baud rate during the transfer, and after is
                // read once GetEEPROM returns. Together they show the port switching to 115200 for
                // the transfer and going back to 9600.
                read = dev.GetEEPROM(B2050Device.EEPROMMap.Standard, (n, total) => rate = port.BaudRate);
                after = port.BaudRate;
            }, "--eeprom " + Write("eeprom", image));
            Assert.Equal(image, read);
            Assert.Equal(new[] { 115200, 9600 }, new[] { rate, after });
        }

        [Theory]
        [InlineData(2500)] // 1000 + 1000 + 500
        [InlineData(600)]  // one short block
        public void EepromWriteLeavesTheImageInTheRadio(int size)
        {
            byte[] image = Random(size, 2);
            string file = Write("eeprom", new byte[0]);
            Radio radio = Run(dev => dev.SetEEPROM(B2050Device.EEPROMMap.ALE, image, null), "--eeprom " + file);
            // The whole write appears as a single recorded command, however many blocks it takes.
            Assert.Equal(new[] { "SAW" }, radio.Commands);
            Assert.Equal(image, File.ReadAllBytes(file + ".ale"));
        }

        /// <summary>A memory transfer nothing answers leaves capture mode, so later replies are framed again.</summary>
        [Fact]
        public void UnansweredEepromTransfersStopCapturing()
        {
            // The loopback echoes whatever is written, so each Query below comes straight back as
            // its own reply.
            using (new StandIn("loopback.py", Link))
            {
                var port = StandIn.Open(Link);
                // A 300 ms QueryTimeout keeps the unanswered transfers short.
                var dev = new B2050Device { Port = port, QueryTimeout = 300 };
                var frames = new List<string>();
                dev.Receive += (s, data) => { if (data != null) lock (frames) frames.Add(data.ToAscii()); };
                try
                {
                    // With the port closed, the EEPROM read gets no answer and has to give up by
                    // timeout.
                    port.Close();
                    dev.GetEEPROM(B2050Device.EEPROMMap.Standard, null);
                    port.Open();
                    // The trailing 0x11 byte ends the echoed frame, and the frames asserted below
                    // hold only the text before it.
                    dev.Query("read\n\x11");
                    Assert.True(StandIn.Until(() => { lock (frames) return frames.Count == 1; }));
                    port.Close();
                    dev.SetEEPROM(B2050Device.EEPROMMap.Standard, new byte[10], null);
                    port.Open();
                    dev.Query("write\n\x11");
                    Assert.True(StandIn.Until(() => { lock (frames) return frames.Count == 2; }));
                    // Exactly two frames, each equal to its query, show that neither failed
                    // transfer left the device capturing raw memory data.
                    Assert.Equal(new[] { "read\n", "write\n" }, frames);
                }
                finally { port.Close(); port.Dispose(); }
            }
        }
    }
}
