/*
 * Runs IOStream and the types layered on it against a port whose far end echoes what is written,
 * so each test writes bytes and checks what comes back. StandIn.Received captures incoming text
 * from the moment it is called, and StandIn.Until waits on a condition and reports whether it came
 * true, so tests wait for the echo instead of sleeping a fixed time. The querier test also drives
 * queries from several threads at once.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Eltalor;
using Eltalor.IO;
using Eltalor.IO.Ports;
using Eltalor.Text;
using Xunit;

namespace Tests.IO
{
    /// <summary>IOStream and its reader, writer, querier and System.IO adaptor over a port on a loopback plug.</summary>
    public class StreamTests : System.IDisposable
    {
        const string Link = "/dev/ttyUSB97";
        readonly StandIn plug = new StandIn("loopback.py", Link);
        readonly EltalorSerialPort port = StandIn.Open(Link);
        readonly IOStream stream = new IOStream();

        public StreamTests() { stream.Port = port; }

        public void Dispose()
        {
            stream.Dispose();
            port.Close();
            port.Dispose();
            plug.Dispose();
        }

        [Fact]
        public void StreamAndAdaptorForwardData()
        {
            var senders = new List<object>();
            var notices = new List<Notice>();
            stream.Receive += (s, d) => { lock (senders) senders.Add(s); };
            stream.Message += (s, n) => { lock (notices) notices.Add(n); };
            var received = StandIn.Received(stream);

            Assert.Equal(2, stream.Write("hi".ToBytesAscii(), 0, 2));
            Assert.True(StandIn.Until(() => received() == "hi"));
            lock (senders) Assert.All(senders, s => Assert.Same(stream, s));
            // A count of 5 against a one-byte buffer is expected to write nothing, return 0 and
            // raise one Error notice rather than throw.
            Assert.Equal(0, stream.Write(new byte[1], 0, 5));
            lock (notices) Assert.Equal(NoticeGroup.Error, Assert.Single(notices).Group);
            stream.IOCtrl((int)IOControl.SetBaudRate, 19200);
            Assert.Equal(19200, port.BaudRate);

            System.IO.Stream adaptor = new IOStreamAdaptor(stream);
            Assert.False(adaptor.CanSeek);
            adaptor.Write("hello".ToBytesAscii(), 0, 5);
            // Length counts buffered echo bytes, so reaching 5 means all of hello is waiting to be
            // read.
            Assert.True(StandIn.Until(() => adaptor.Length == 5));
            var buffer = new byte[10];
            Assert.Equal(5, adaptor.Read(buffer, 0, 10));
            Assert.Equal("hello", new List<byte>(buffer).GetRange(0, 5).ToAscii());
            Assert.Equal(0, adaptor.Read(buffer, 0, 10));
            // This receiver shows that data still reaches the stream after Close, so Length
            // staying 0 means the closed adaptor stopped buffering, not that the echo went
            // missing.
            var after = StandIn.Received(stream);
            adaptor.Close();
            stream.Write("x".ToBytesAscii(), 0, 1);
            Assert.True(StandIn.Until(() => after() == "x"));
            Assert.Equal(0, adaptor.Length);
        }

        [Fact]
        public void WriterTerminatesLinesAndReaderSplitsThem()
        {
            var reader = new IOStreamReader(stream);
            var received = StandIn.Received(stream);
            var writer = new IOStreamWriter(stream);
            writer.WriteLine("ab");
            // The default terminator gave ab followed by a lone CR; CRLF and then LF apply only to
            // the lines written after each change.
            writer.WriteTerminator = LineEnd.CRLF;
            writer.WriteLine("c");
            stream.WriteByte((byte)'d');
            writer.WriteTerminator = LineEnd.LF;
            writer.WriteLine("");
            writer.Write(new byte[] { (byte)'e', (byte)'f' });
            Assert.True(StandIn.Until(() => received() == "ab\rc\r\nd\nef"));

            reader.ReadTerminator = LineEnd.CRLF;
            Assert.Equal("ab\rc", reader.ReadLine());
            // No CRLF remains, yet ReadLine hands back the rest; the LF read next still starts at
            // d, so this call is expected not to consume it.
            Assert.Equal("d\nef", reader.ReadLine());
            reader.ReadTerminator = LineEnd.LF;
            Assert.Equal("d", reader.ReadLine());
            Assert.Equal("e", reader.Read(1));
            var bytes = new byte[8];
            Assert.Equal(1, reader.Read(bytes, 1, 4));
            Assert.Equal((byte)'f', bytes[1]);
            Assert.Equal("", reader.ReadToEnd());
            Assert.Equal(-1, reader.ReadByte());
        }

        [Fact]
        public void QuerierWaitsSpinsMatchesAndTimesOut()
        {
            var querier = new IOStreamQuerier(stream);
            int timeouts = 0;
            querier.Timeout += (s, e) => timeouts++;

            querier.InterTimeout = 500;
            Assert.Equal("spin reply", querier.Query("spin reply"));
            querier.InterTimeout = 0;
            var pattern = new Protex("*=[##];");
            Assert.Equal("id=42;", querier.Query("id=42;", pattern));
            Assert.Equal("42", pattern[0].ToAscii());
            // With InterTimeout 0 the reply may end after the first chunk, so any non-empty prefix
            // of ping is accepted.
            string first = querier.Query("ping");
            Assert.True(first.Length > 0 && "ping".StartsWith(first), first);
            Assert.Equal(0, timeouts);

            querier.QueryTimeout = 300;
            // xyz never arrives in the echo of abc, so after 300 ms the query returns empty and
            // raises Timeout once.
            Assert.Equal("", querier.Query("abc", "xyz"));
            Assert.Equal(1, timeouts);
            querier.InterTimeout = 200;
            querier.QueryTimeout = 700;
            var watch = System.Diagnostics.Stopwatch.StartNew();
            // An empty query waits out the whole 700 ms QueryTimeout, not just the 200 ms
            // InterTimeout.
            Assert.Equal("", querier.Query(""));
            Assert.True(watch.ElapsedMilliseconds >= 700, watch.ElapsedMilliseconds.ToString());
            Assert.Equal(2, timeouts);

            // A pattern query waiting on one thread keeps its pattern while another thread's waits its turn.
            querier.InterTimeout = 0;
            querier.QueryTimeout = 1500;
            string matched = null;
            var waiting = new Thread(() => matched = querier.Query("", new Protex("*a=[#];")));
            var next = new Thread(() => querier.Query("", new Protex("*b=[#];")));
            waiting.Start();
            // The sleeps order events: the a query is waiting before the b query starts, and both
            // are waiting before the reply is written.
            Thread.Sleep(300);
            next.Start();
            Thread.Sleep(300);
            stream.Write("b=1;a=2;".ToBytesAscii(), 0, 8);
            waiting.Join();
            next.Join();
            Assert.Equal("b=1;a=2;", matched);

            // Queriers on two threads compile the same new patterns at once.
            Task.WaitAll(Task.Run(() => Compile()), Task.Run(() => Compile()));
        }

        static void Compile()
        {
            // No port and a QueryTimeout of 0 leave only pattern handling to exercise;
            // Task.WaitAll rethrows any exception from either task, which fails the test.
            var querier = new IOStreamQuerier(new IOStream()) { QueryTimeout = 0 };
            for (int i = 0; i < 3000; i++)
                querier.Query("", "compiled" + i);
        }
    }
}
