using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Eltalor;
using Eltalor.IO;
using Eltalor.IO.Ports;

namespace Tests.IO
{
    /// <summary>
    /// Runs one stand-in from stubs/ on its own /dev link (with a log file when asked) and stops it
    /// again, removing the link.
    /// </summary>
    sealed class StandIn : IDisposable
    {
        readonly Process process;
        readonly string link;

        public StandIn(string script, string link, bool log = false)
        {
            string root = Path.GetDirectoryName(typeof(StandIn).Assembly.Location);
            while (!Directory.Exists(Path.Combine(root, "stubs")))
                root = Path.GetDirectoryName(root.TrimEnd('/'));
            this.link = link;
            Log = log ? Path.GetTempFileName() : "";
            File.Delete(link);
            var info = new ProcessStartInfo("python3", Path.Combine(root, "stubs", script) + " " + link + " " + Log)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            process = Process.Start(info);
            if (process.StandardOutput.ReadLine() != "ready")
                throw new Exception(script + " did not start on " + link);
        }

        public string Log { get; private set; }

        /// <summary>What the stand-in has logged so far.</summary>
        public string LogText
        {
            get
            {
                using (var s = new FileStream(Log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    return new StreamReader(s).ReadToEnd();
            }
        }

        public void Dispose()
        {
            try { process.Kill(); } catch (InvalidOperationException) { }
            process.WaitForExit();
            File.Delete(link);
            if (Log != "")
                File.Delete(Log);
        }

        /// <summary>Polls cond (running each between polls) for up to ten seconds.</summary>
        public static bool Until(Func<bool> cond, Action each = null)
        {
            var sw = Stopwatch.StartNew();
            while (!cond())
            {
                if (sw.ElapsedMilliseconds > 10000)
                    return false;
                if (each != null)
                    each();
                Thread.Sleep(20);
            }
            return true;
        }

        /// <summary>An open serial port on link.</summary>
        public static EltalorSerialPort Open(string link)
        {
            var port = new EltalorSerialPort(link);
            if (!port.Open())
                throw new Exception("cannot open " + link);
            return port;
        }

        /// <summary>Collects what a stream receives, as text.</summary>
        public static Func<string> Received(IIOStream stream)
        {
            var sb = new StringBuilder();
            stream.Receive += (s, data) => { lock (sb) sb.Append(data.ToAscii()); };
            return () => { lock (sb) return sb.ToString(); };
        }
    }
}
