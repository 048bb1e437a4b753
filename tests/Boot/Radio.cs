/*
 * Test plumbing for one download. Radio runs python3 stubs/radio.py on a device path with a temp
 * file for its record, and Download.Run drives a Loader against that path. Stop ends the process
 * and parses the JSON record once. Sector, Dsp, Stray, Commands and Rates read that parsed record,
 * so they need Stop first. Run polls the loader's worker into a Result until the worker ends or
 * the timeout passes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Web.Script.Serialization;
using Eltalor.Boot;
using Eltalor.IO.Ports;
using Eltalor.Threading;

namespace Tests.Boot
{
    /// <summary>
    /// The radio's stand-in (stubs/radio.py) on one /dev link, started and stopped here; Stop reads
    /// back what it received.
    /// </summary>
    public sealed class Radio : IDisposable
    {
        readonly Process proc;
        readonly string record = Path.GetTempFileName();
        Dictionary<string, object> rec;

        public Radio(string port, string options = "")
        {
            string root = Path.GetDirectoryName(typeof(Radio).Assembly.Location);
            // Walks up from the test assembly's folder to the first folder holding stubs/radio.py.
            // TrimEnd stops a trailing slash from keeping GetDirectoryName at the same level.
            while (!File.Exists(Path.Combine(root, "stubs", "radio.py")))
                root = Path.GetDirectoryName(root.TrimEnd('/'));
            proc = new Process { StartInfo = new ProcessStartInfo("python3",
                "stubs/radio.py --port " + port + " --record " + record + " " + options)
                { WorkingDirectory = root, UseShellExecute = false, RedirectStandardOutput = true } };
            var ready = new ManualResetEventSlim();
            // The script prints a line containing "ready" once it listens; Data is null when the
            // output stream ends.
            proc.OutputDataReceived += (s, e) => { if (e.Data != null && e.Data.Contains("ready")) ready.Set(); };
            proc.Start();
            proc.BeginOutputReadLine();
            if (!ready.Wait(10000)) throw new Exception("The radio's stand-in did not start.");
        }

        public Radio Stop()
        {
            // Parses only once, and only while the process still runs; later calls keep the same
            // record, so Dispose after an explicit Stop does nothing more.
            if (rec == null && !proc.HasExited)
            {
                // kill without a signal option sends SIGTERM. The record is read after the process
                // exits or 10 seconds pass.
                Process.Start("kill", proc.Id.ToString()).WaitForExit();
                proc.WaitForExit(10000);
                rec = new JavaScriptSerializer { MaxJsonLength = int.MaxValue }
                    .Deserialize<Dictionary<string, object>>(File.ReadAllText(record));
            }
            return this;
        }

        public byte[] Sector(int n)
        {
            var sectors = (IDictionary)rec["sectors"];
            // JSON keys are strings, so the sector number is looked up as text; an unrecorded
            // sector gives null.
            return sectors.Contains(n.ToString()) ? Hex(sectors[n.ToString()]) : null;
        }
        public byte[] Dsp { get { return Hex(rec["dsp"]); } }
        public string Stray { get { return (string)rec["stray"]; } }
        public string[] Commands { get { return ((IEnumerable)rec["commands"]).Cast<string>().ToArray(); } }
        public int[] Rates { get { return ((IEnumerable)rec["rates"]).Cast<int>().ToArray(); } }

        static byte[] Hex(object text)
        {
            string s = (string)text;
            // Two hex digits per byte: "0A1B" gives 0A 1B.
            return Enumerable.Range(0, s.Length / 2).Select(i => Convert.ToByte(s.Substring(2 * i, 2), 16)).ToArray();
        }

        public void Dispose()
        {
            Stop();
            File.Delete(record);
        }
    }

    /// <summary>What a download left: the log, the worker's end state, the highest progress seen.</summary>
    public class Result
    {
        public List<string> Log = new List<string>();
        public WorkerRunState State;
        public float MaxPercent;
    }

    public static class Download
    {
        /// <summary>
        /// One download as the program runs it: LoaderFactory.Create with the file, the loader given
        /// an opened EltalorSerialPort, Loader.Run, the worker followed to Finished or Cancelled
        /// (cancelled by the user once cancelWhen says so), then the port closed.
        /// </summary>
        public static Result Run(string file, string port, Action<Loader> setup = null,
            Func<Result, bool> cancelWhen = null, int timeoutMs = 60000)
        {
            // setup runs after Create and before the port is attached, so it can change the loader
            // before anything is sent.
            Loader loader = LoaderFactory.Create(file, ProviderType.Unknown);
            if (setup != null) setup(loader);
            var sp = new EltalorSerialPort(port);
            loader.Device = sp;
            sp.Open();
            loader.Run();
            MonitoredWorker mw = loader.Worker;
            var r = new Result();
            var clock = Stopwatch.StartNew();
            // Every 2 ms the loop records the highest percentage, drains messages, runs the cancel
            // check and reads the state; on timeout the last state read, such as Running, stays.
            do
            {
                r.MaxPercent = Math.Max(r.MaxPercent, mw.GetPercentage());
                while (mw.Messages.Count > 0) r.Log.Add(mw.Messages.Dequeue().ToString());
                if (cancelWhen != null && cancelWhen(r))
                {
                    mw.Cancel(MonitoredWorker.WorkerCancelReasons.UserCancel);
                    // Cleared so the cancel is sent only once.
                    cancelWhen = null;
                }
                r.State = mw.RunState;
                Thread.Sleep(2);
            } while (r.State != WorkerRunState.Finished && r.State != WorkerRunState.Cancelled
                && clock.ElapsedMilliseconds < timeoutMs);
            while (mw.Messages.Count > 0) r.Log.Add(mw.Messages.Dequeue().ToString());
            sp.Close();
            sp.Dispose();
            return r;
        }
    }
}
