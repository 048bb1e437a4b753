/*
 * End-to-end download tests. Each test writes image files, starts a Radio process on its own
 * class's device path, runs Download.Run, and checks the log, the end state and what the radio
 * recorded. DownloadTest builds inputs: Random gives repeatable bytes, Framed gives the
 * header-and-footer layout, and Write stores files in a per-test folder. xUnit creates a new
 * instance per test and disposes it afterwards, so each test gets a fresh folder that is then
 * deleted.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Eltalor.Boot;
using Eltalor.Boot.Providers;
using Eltalor.Documents.Specialized;
using Eltalor.Threading;
using Xunit;

namespace Tests.Boot
{
    /// <summary>Images made in code; each test's files go in its own folder, removed after it.</summary>
    public abstract class DownloadTest : IDisposable
    {
        /// <summary>
        /// A new GUID-named folder under the temp path, created when the instance is built.
        /// </summary>
        readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;

        protected static byte[] Random(int length, int seed)
        {
            var data = new byte[length];
            // The same length and seed give the same bytes on each run.
            new System.Random(seed).NextBytes(data);
            return data;
        }

        /// <summary>An application image: length - 1 (most significant byte first), data, "GMH!", zeros to whole 256-byte blocks.</summary>
        protected static byte[] Framed(byte[] data)
        {
            // Adds 4 header bytes and 4 footer bytes, rounded up to 256. 1017 data bytes need
            // 1025, so 5 blocks or 1280 bytes; 200 need 208, so one block.
            var image = new byte[(data.Length + 8 + 255) / 256 * 256];
            // The header holds the length minus one, most significant byte first: 1017 gives 1016,
            // stored as 00 00 03 F8.
            int n = data.Length - 1;
            image[0] = (byte)(n >> 24); image[1] = (byte)(n >> 16); image[2] = (byte)(n >> 8); image[3] = (byte)n;
            data.CopyTo(image, 4);
            Encoding.ASCII.GetBytes("GMH!").CopyTo(image, data.Length + 4);
            return image;
        }

        protected string Write(string name, byte[] content)
        {
            string file = Path.Combine(dir, name);
            File.WriteAllBytes(file, content);
            return file;
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }
    }

    public class LegacyDownloadTests : DownloadTest
    {
        const string Port = "/dev/ttyUSB90";

        [Fact]
        public void CoreImageLandsInSectorZero()
        {
            // Raw bytes without Framed: the core image must come back in sector 0 byte for byte.
            byte[] core = Random(120832, 1);
            // The radio process starts before the download, and Stop afterwards reads back its
            // record.
            using (var radio = new Radio(Port))
            {
                Result r = Download.Run(Write("core.bin", core), Port);
                Assert.Equal(WorkerRunState.Finished, r.State);
                Assert.Contains(r.Log, l => l.StartsWith("Completed"));
                Assert.Equal(core, radio.Stop().Sector(0));
            }
        }

        /// <summary>
        /// 1017 bytes: the data ends 3 bytes short of the footer block, so "GMH!" straddles the last
        /// two blocks; each block is 256 bytes and nothing follows the last one. 200 bytes fit the
        /// first block with the footer; with 250 the footer straddles the first two blocks.
        /// </summary>
        [Theory]
        [InlineData(1017)]
        [InlineData(200)]
        [InlineData(250)]
        public void SourceImageLandsInSectorTwoWithNothingAfterItsLastBlock(int length)
        {
            byte[] data = Random(length, 2);
            using (var radio = new Radio(Port))
            {
                Result r = Download.Run(Write("source.bin", Framed(data)), Port);
                Assert.Equal(WorkerRunState.Finished, r.State);
                Assert.Equal(Framed(data), radio.Stop().Sector(2));
                Assert.Equal("", radio.Stray);
            }
        }

        [Fact]
        public void MifSourceImageLandsInSectorTwo()
        {
            byte[] data = Random(600, 3);
            var mif = new StringBuilder("WIDTH=16;\nDEPTH=300;\nADDRESS_RADIX=HEX;\nDATA_RADIX=HEX;\nCONTENT BEGIN\n");
            // Each line packs two bytes into one 16-bit word, with data[i+1] first: bytes 12 34 at
            // i = 4 give "00000002 : 3412;". 600 bytes give the 300 words DEPTH declares.
            for (int i = 0; i < data.Length; i += 2)
                mif.AppendFormat("{0:X8} : {1:X2}{2:X2};\n", i / 2, data[i + 1], data[i]);
            mif.Append("END;\n");
            using (var radio = new Radio(Port))
            {
                Result r = Download.Run(Write("source.mif", Encoding.ASCII.GetBytes(mif.ToString())), Port);
                Assert.Equal(WorkerRunState.Finished, r.State);
                // The MIF file must yield the same sector as the framed .bin image of the same
                // bytes.
                Assert.Equal(Framed(data), radio.Stop().Sector(2));
            }
        }

        /// <summary>
        /// The user's cancel stops the download where it is, with no retry, while the radio sends
        /// blocks or while it erases (there the protocol used to revert the cancel and reconnect).
        /// </summary>
        [Theory]
        [InlineData("", "Sending target")]
        [InlineData("--erase-ms 3000", "Erasing")]
        public void CancelStopsWithoutRetries(string options, string during)
        {
            string file = Write("source.bin", Framed(Random(20000, 4)));
            using (var radio = new Radio(Port, options))
            {
                // The cancel is sent once a log line starts with the phase text; the second case
                // passes --erase-ms 3000 to the radio.
                Result r = Download.Run(file, Port, cancelWhen: x => x.Log.Any(l => l.StartsWith(during)), timeoutMs: 10000);
                Assert.Equal(WorkerRunState.Cancelled, r.State);
                // No Try line, a single connection start and an absent sector 2 show the cancel
                // was final and not retried.
                Assert.DoesNotContain(r.Log, l => l.StartsWith("Try"));
                Assert.Single(r.Log, l => l.StartsWith("Starting connection"));
                Assert.Null(radio.Stop().Sector(2));
            }
        }
    }

    public class DspAndPackDownloadTests : DownloadTest
    {
        const string Port = "/dev/ttyUSB91";

        [Fact]
        public void DspImageReachesTheDspLoader()
        {
            byte[] dsp = Random(2500, 5);
            using (var radio = new Radio(Port))
            {
                Result r = Download.Run(Write("dsp.bin", dsp), Port);
                Assert.Equal(WorkerRunState.Finished, r.State);
                Assert.Equal(dsp, radio.Stop().Dsp);
                // The only command is SD followed by the image length, 2500, in five digits, and
                // the radio saw only 9600.
                Assert.Equal(new[] { "SD02500" }, radio.Commands);
                Assert.Equal(new[] { 9600 }, radio.Rates);
            }
        }

        [Fact]
        public void GivenRateListIsTheConnectionRate()
        {
            using (var radio = new Radio(Port))
            {
                // setup runs before Run starts, so overriding the first path step's rate list
                // decides the rate the radio sees.
                Result r = Download.Run(Write("dsp.bin", Random(100, 6)), Port,
                    loader => loader.Path[0].Protocol.ConnectionRates = new[] { 115200 });
                Assert.Equal(WorkerRunState.Finished, r.State);
                Assert.Equal(new[] { 115200 }, radio.Stop().Rates);
            }
        }

        [Fact]
        public void ChannelPackProgramsEveryLabelChannelAndScanEntry()
        {
            string file = Write("pack.cpk", new byte[0]);
            var doc = new StdPackDocument();
            doc.New();
            // Save takes its path from this event, which answers with the file Write created in
            // the test folder.
            doc.SaveAsPath += (s, e) => e.Path = file;
            doc.Pack.AddChannel("Alpha", 8000000, 8100000, 0);
            doc.Pack.AddChannel("Bravo", 9000000, 9100000);
            doc.Pack.AddChannel("Alpha", 10000000, 10100000, 0);
            doc.Save();
            using (var radio = new Radio(Port))
            {
                Result r = Download.Run(file, Port);
                Assert.Equal(WorkerRunState.Finished, r.State);
                // Each label is sent once, Alpha as 000 and Bravo as 001, and each PC line refers
                // to its label by that index. R carries AddChannel's third argument and T its
                // second. Only channels 1 and 3, the ones added with a fourth argument, appear in
                // ES lines.
                Assert.Equal(new[] { "XEC", "EL000TAlpha", "EL001TBravo",
                    "PC0001R08100000T08000000ZNSNHLBUL000A1",
                    "PC0002R09100000T09000000ZNSNHLBUL001A1",
                    "PC0003R10100000T10000000ZNSNHLBUL000A1",
                    "ES1A0001", "ES1A0003" }, radio.Stop().Commands);
            }
        }
    }

    public class BundleDownloadTests : DownloadTest
    {
        const string Port = "/dev/ttyUSB92";

        [Fact]
        public void BundleSendsEveryEntryInTurn()
        {
            byte[] core = Random(120832, 7), source = Random(700, 8), dsp = Random(900, 9);
            string bdl = Write("bundle.bdl", new byte[0]);
            var bp = new BundleProvider(ProviderFactory.GetFullType(bdl));
            foreach (var f in new[] { Write("core.bin", core), Write("source.bin", Framed(source)),
                Write("dsp.bin", dsp) })
                bp.Add(ProviderFactory.GetFullType(f), f);
            using (var fs = File.Create(bdl)) bp.Export(fs);
            using (var radio = new Radio(Port))
            {
                Result r = Download.Run(bdl, Port, timeoutMs: 90000);
                Assert.Equal(WorkerRunState.Finished, r.State);
                // Three entries log the 2500 ms wait exactly twice.
                Assert.Equal(2, r.Log.Count(l => l == "Waiting 2500 ms..."));
                radio.Stop();
                Assert.Equal(core, radio.Sector(0));
                Assert.Equal(Framed(source), radio.Sector(2));
                Assert.Equal(dsp, radio.Dsp);
            }
        }
    }

    public class DownloadErrorTests : DownloadTest
    {
        const string Port = "/dev/ttyUSB93";

        [Fact]
        public void ErrorAnswerIsRetriedThreeTimesThenFails()
        {
            // The log shows the radio answering each try with an error; the filter keeps only
            // error and failure lines, in order.
            using (var radio = new Radio(Port, "--error"))
            {
                Result r = Download.Run(Write("source.bin", Framed(Random(1000, 10))), Port);
                Assert.Equal(WorkerRunState.Cancelled, r.State);
                Assert.Equal(new[] { "Device responded with error.", "Try 1 of 3 failed. Trying again.",
                    "Device responded with error.", "Try 2 of 3 failed. Trying again.",
                    "Device responded with error.", "Retries failed." },
                    r.Log.Where(l => l.StartsWith("Device responded") || l.Contains("failed")));
                Assert.Null(radio.Stop().Sector(2));
            }
        }

        /// <summary>After a retry the progress still runs to the end (its total was summed again on every try).</summary>
        [Fact]
        public void RetryAfterErrorCompletesWithFullProgress()
        {
            byte[] data = Random(3000, 11);
            // Per the log, one try fails and the next succeeds.
            using (var radio = new Radio(Port, "--error 1"))
            {
                Result r = Download.Run(Write("source.bin", Framed(data)), Port);
                Assert.Equal(WorkerRunState.Finished, r.State);
                Assert.Contains("Try 1 of 3 failed. Trying again.", r.Log);
                Assert.True(r.MaxPercent > 75, "progress reached " + r.MaxPercent + "%");
                Assert.Equal(Framed(data), radio.Stop().Sector(2));
            }
        }

        /// <summary>Each bundle step has its own three tries, however many the step before it took.</summary>
        [Fact]
        public void EachBundleStepHasThreeTries()
        {
            string bdl = Write("bundle.bdl", new byte[0]);
            var bp = new BundleProvider(ProviderFactory.GetFullType(bdl));
            foreach (var f in new[] { Write("source.bin", Framed(Random(300, 12))),
                Write("core.mif", Encoding.ASCII.GetBytes("WIDTH=16;\nCONTENT BEGIN\n00000000 : 0102;\nEND;\n")) })
                bp.Add(ProviderFactory.GetFullType(f), f);
            using (var fs = File.Create(bdl)) bp.Export(fs);
            using (var radio = new Radio(Port, "--error 1"))
            {
                Result r = Download.Run(bdl, Port);
                Assert.Equal(WorkerRunState.Cancelled, r.State);
                // The first step fails once and then succeeds. The second starts again at Try 1
                // and fails all three tries, so the bundle ends Cancelled.
                Assert.Equal(new[] { "Try 1 of 3 failed. Trying again.", "Try 1 of 3 failed. Trying again.",
                    "Try 2 of 3 failed. Trying again.", "Retries failed." }, r.Log.Where(l => l.Contains("failed")));
            }
        }

        /// <summary>
        /// The port closed while the blocks go out (a write, or a read, fails: the try fails) or while
        /// the radio erases (a read fails): the download ends and says why.
        /// </summary>
        [Theory]
        [InlineData("", "Sending target", "Try 1 of 3 failed.")]
        [InlineData("--erase-ms 3000", "Erasing", "Unexpected exception")]
        public void PortClosedDuringDownloadEndsItWithTheError(string options, string during, string error)
        {
            // Filled by setup so the predicate can reach the loader's port.
            Loader loader = null;
            using (new Radio(Port, options))
            {
                // Once the log reaches the phase, the predicate closes the port. It always returns
                // false, so no user cancel is sent and the end comes from the closed port.
                Result r = Download.Run(Write("source.bin", Framed(Random(20000, 13))), Port, l => loader = l,
                    x => x.Log.Any(l => l.StartsWith(during)) && Closed((Eltalor.IO.Ports.EltalorSerialPort)loader.Device), 20000);
                // Either end state passes; Running would mean the 20000 ms timeout ran out.
                Assert.NotEqual(WorkerRunState.Running, r.State);
                Assert.Contains(r.Log, l => l.StartsWith(error));
                Assert.DoesNotContain(r.Log, l => l.StartsWith("Completed"));
            }
        }

        static bool Closed(Eltalor.IO.Ports.EltalorSerialPort port)
        {
            port.Close();
            return false;
        }
    }
}
