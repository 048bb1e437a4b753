/*
 * Drives MainForm's download on the test thread against a Radio created on Port, then checks both
 * the log text and what the radio received once radio.Stop() is called after Ui.Run returns. Every
 * test creates its Radio before NewForm, because the port must already be listed when the form's
 * selector is filled. Download opens a file, presses a button, and pumps messages until the run's
 * worker is gone and its queued messages are logged. It returns only the text that run added,
 * which the tests examine with Count by line prefix. The dir folder and the settings file are both
 * removed on Dispose.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using bcpgui;
using Eltalor.Boot;
using Eltalor.Boot.Providers;
using Eltalor.IO.Forms;
using Eltalor.Threading;
using Tests.Boot;
using Xunit;

namespace Tests.Gui
{
    /// <summary>
    /// The download jobs through MainForm's own path: the radio's stand-in starts first, so the
    /// form's port selector lists its port, which is picked there; the image is opened as the
    /// program does, the Download button's handler runs and the form is followed until the
    /// download has ended and its messages are in the log.
    /// </summary>
    [Collection("Gui")]
    public class DownloadTests : IDisposable
    {
        /// <summary>
        /// NewForm looks for this name in the selector behind "[Serial] ", and the last test
        /// expects that same text as the restored selection.
        /// </summary>
        const string Port = "/dev/ttyUSB88";
        /// <summary>
        /// Last log line of a cancelled or failed run; the retry test compares it trimmed, because
        /// its lines are split on "\r\n".
        /// </summary>
        const string Aborted = "Aborted (possibly with errors).\r\n";
        /// <summary>
        /// Images for this test are written here; Dispose deletes the folder with all it holds.
        /// </summary>
        readonly string dir = Ui.Dir();

        public DownloadTests()
        {
            // No saved port, file list or rate from an earlier test can leak in; the "Gui"
            // collection keeps xUnit from running these alongside the other tests that share this
            // settings file.
            File.Delete(Ui.SettingsFile);
        }

        public void Dispose()
        {
            File.Delete(Ui.SettingsFile);
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// A fixed seed yields the same bytes every run, e.g. Random(20000, 1) always gives the
        /// same 20000 bytes, so a failing comparison repeats exactly.
        /// </summary>
        static byte[] Random(int length, int seed)
        {
            byte[] data = new byte[length];
            new System.Random(seed).NextBytes(data);
            return data;
        }

        static PortSelectorControl Ports(MainForm form) { return Ui.Get<PortSelectorControl>(form, "cbPorts"); }

        /// <summary>A new form with the radio's port picked in its port selector.</summary>
        static MainForm NewForm()
        {
            MainForm form = Ui.NewForm();
            ComboBox ports = Ui.Get<ComboBox>(Ports(form), "cbPort");
            // Single throws unless the port appears exactly once, so the Radio for Port must exist
            // before this call, as each test's using block arranges.
            ports.SelectedItem = ports.Items.Cast<object>().Single(p => p.ToString() == "[Serial] " + Port);
            return form;
        }

        /// <summary>
        /// Runs the form's tsbDownload_Click handler by name with a null sender, as the button
        /// would.
        /// </summary>
        static void Press(MainForm form) { Ui.Call(form, "tsbDownload_Click", null, EventArgs.Empty); }

        /// <summary>
        /// Opens file, runs press (the Download button unless given), pumps the form's messages
        /// (calling during with the log so far) until the download has ended and the last of its
        /// messages is logged; returns what it added to the log.
        /// </summary>
        static string Download(MainForm form, string file, Action<MainForm> press = null, Action<string> during = null)
        {
            Ui.Open(form, file);
            // Log length before the press; each Substring(start) below yields only this run's
            // text, so two runs on one form are checked apart.
            int start = Ui.Log(form).Length;
            (press ?? Press)(form);
            // Read once, right after the press; if no worker was started, as when no port is
            // picked, the loop is skipped and the log is returned at once.
            MonitoredWorker worker = Ui.Get<MonitoredWorker>(form, "mw");
            Stopwatch clock = Stopwatch.StartNew();
            // Keeps pumping while the form still holds a worker or the captured one still has
            // queued messages, so the final lines reach the log even after the form's field is
            // cleared. The 60 second cap ends a hung run, and the assertions then fail on the
            // partial log.
            while (worker != null && (Ui.Get<MonitoredWorker>(form, "mw") != null || worker.Messages.Count > 0)
                && clock.Elapsed.TotalSeconds < 60)
            {
                // The form's handlers and timers run on this thread only while DoEvents pumps;
                // without it nothing would reach the log.
                Application.DoEvents();
                // during gets the whole text so far on every pass, not only new lines, so a caller
                // must guard a one-time action with its own flag.
                if (during != null) during(Ui.Log(form).Substring(start));
                Thread.Sleep(10);
            }
            return Ui.Log(form).Substring(start);
        }

        /// <summary>
        /// Splits on '\n' only, so each line keeps its '\r'; StartsWith is unaffected, and every
        /// line beginning with the given text is counted.
        /// </summary>
        static int Count(string log, string line) { return log.Split('\n').Count(l => l.StartsWith(line)); }

        /// <summary>
        /// The drop-down's entry is sent alone (and a .mif entry writes no .bin beside the bundle,
        /// as it used to); Download sends both entries with the wait between them.
        /// </summary>
        [Fact]
        public void BundleDownloadSendsEveryEntryAndTheDropDownOneEntry()
        {
            byte[] data = Random(20000, 1), dsp = Random(2000, 2);
            string bundle = Path.Combine(dir, "radio-bundle-1.0.bdl");
            BundleProvider bp = new BundleProvider(null);
            // A .mif source and a raw DSP image are added under their full types, and the bundle
            // is written to disk so the form opens it like any file.
            foreach (string f in new[] { Ui.Write(dir, "radio-source-1.0.mif", Encoding.ASCII.GetBytes(Ui.Mif(data, 0))),
                Ui.Write(dir, "radio-dsp-1.0.bin", dsp) })
                bp.Add(ProviderFactory.GetFullType(f), f);
            using (FileStream fs = new FileStream(bundle, FileMode.Create)) bp.Export(fs);

            using (Radio radio = new Radio(Port))
            {
                Ui.Run(() =>
                {
                    MainForm form = NewForm();
                    ToolStripSplitButton download = Ui.Get<ToolStripSplitButton>(form, "tsbDownload");
                    // The first run uses the split button's drop-down item 0 instead of the button
                    // itself.
                    string log = Download(form, bundle, f => Ui.Call(f, "tsbDownload_DropDownItemClicked",
                        download, new ToolStripItemClickedEventArgs(download.DropDown.Items[0])));
                    Assert.Equal(1, Count(log, "Sending header"));
                    Assert.Equal(1, Count(log, "Completed"));
                    Assert.EndsWith("Port closed normally.\r\n", log);
                    Assert.False(File.Exists(Path.Combine(dir, "radio-bundle-1.0.bin")));

                    MsgProgressBar bar = Ui.Get<MsgProgressBar>(form, "msgProgressBar1");
                    // most keeps the highest bar value seen during the run; together with the
                    // final 0 check, it shows the bar both moved and was reset.
                    int most = 0;
                    log = Download(form, bundle, during: l => most = Math.Max(most, bar.Value));
                    // One wait line and two Completed lines: both entries went out in a single
                    // run, with the wait between them.
                    Assert.Equal(1, Count(log, "Waiting 2500 ms..."));
                    Assert.Equal(2, Count(log, "Completed"));
                    Assert.EndsWith("Port closed normally.\r\n", log);
                    Assert.True(most > 0, "the progress bar moved");
                    Assert.Equal(0, bar.Value);
                    form.Close();
                });
                radio.Stop();
                // Sector 2 must hold exactly the bytes Ui.Source(data) gives, and the DSP area the
                // raw dsp bytes.
                Assert.Equal(Ui.Source(data), radio.Sector(2));
                Assert.Equal(dsp, radio.Dsp);
                // Over both runs and all three entries sent, the radio recorded this single
                // command and no other.
                Assert.Equal(new[] { "SD02000" }, radio.Commands);
            }
        }

        [Fact]
        public void MifSourceIsWrittenAsBinBesideItAndDownloaded()
        {
            byte[] data = Random(500, 3);
            string mif = Ui.Write(dir, "radio-source-2.0.mif", Encoding.ASCII.GetBytes(Ui.Mif(data, 0)));
            using (Radio radio = new Radio(Port))
            {
                Ui.Run(() =>
                {
                    MainForm form = NewForm();
                    Assert.EndsWith("Port closed normally.\r\n", Download(form, mif));
                    form.Close();
                });
                // The .bin written beside the .mif holds the same bytes the radio received in
                // sector 2; Stop() returns the radio, so Sector can be chained.
                Assert.Equal(Ui.Source(data), File.ReadAllBytes(Path.Combine(dir, "radio-source-2.0.bin")));
                Assert.Equal(Ui.Source(data), radio.Stop().Sector(2));
            }
        }

        [Fact]
        public void RateFromSettingsIsTheProtocolsConnectionRate()
        {
            using (Radio radio = new Radio(Port))
            {
                Ui.Run(() =>
                {
                    MainForm form = NewForm();
                    Ui.Open(form, Ui.Write(dir, "radio-dsp-2.0.bin", Random(300, 4)));
                    // The popup is answered by setting its only combobox to "115200" and clicking
                    // OK; Single fails if the popup has more than one combobox.
                    Ui.Answering(() => Ui.Call(form, "tsbSettings_Click", null, EventArgs.Empty), f =>
                    {
                        f.Controls.OfType<ComboBox>().Single().SelectedItem = "115200";
                        f.Controls.OfType<Button>().First(b => b.Text == "OK").PerformClick();
                    });
                    Assert.StartsWith("Starting connection at 115200...", Download(form, Path.Combine(dir, "radio-dsp-2.0.bin")));
                    form.Close();
                });
                // Rates lists every rate the radio saw, so a single entry means no other rate was
                // tried.
                Assert.Equal(new[] { 115200 }, radio.Stop().Rates);
            }
        }

        [Fact]
        public void CancelAbortsWithoutRetriesClosesThePortAndEnablesTheControls()
        {
            using (Radio radio = new Radio(Port, "--erase-ms 3000"))
            {
                Ui.Run(() =>
                {
                    MainForm form = NewForm();
                    bool cancelled = false;
                    // Cancel is pressed on the first pass whose log contains "Erasing"; the flag
                    // keeps later passes from pressing it again.
                    string log = Download(form, Ui.Write(dir, "radio-source-3.0.bin", Ui.Source(Random(5000, 5))), during: l =>
                    {
                        if (!cancelled && l.Contains("Erasing"))
                        {
                            // Cancel must already be enabled while the run is going, or the click
                            // below would test nothing real.
                            Assert.True(Ui.Get<ToolStripButton>(form, "tsbCancel").Enabled);
                            Ui.Call(form, "tsbCancel_Click", null, EventArgs.Empty);
                            cancelled = true;
                        }
                    });
                    Assert.EndsWith(Aborted, log);
                    // One connection start and no "Try" lines: cancelling ends the run without any
                    // retry.
                    Assert.Equal(1, Count(log, "Starting connection"));
                    Assert.Equal(0, Count(log, "Try"));
                    Assert.False(Ports(form).SelectedPort.IsOpen);
                    Assert.True(Ports(form).Enabled && Ui.Get<ToolStripSplitButton>(form, "tsbOpen").Enabled
                        && Ui.Get<ToolStripSplitButton>(form, "tsbDownload").Enabled);
                    Assert.False(Ui.Get<ToolStripButton>(form, "tsbCancel").Enabled);
                    form.Close();
                });
                // Sector 2 stays empty, so nothing from the cancelled run was kept by the radio.
                Assert.Null(radio.Stop().Sector(2));
            }
        }

        /// <summary>
        /// The three quick tries end while the form is busy, between two of its progress ticks;
        /// the end is still reported (it used to be only after a tick had seen the run going).
        /// </summary>
        [Fact]
        public void ErrorAnswersAreRetriedThenAborted()
        {
            using (Radio radio = new Radio(Port, "--error"))
            {
                Ui.Run(() =>
                {
                    MainForm form = NewForm();
                    // This press handler blocks the form's thread until the worker reports
                    // Cancelled; Download's loop starts pumping only after it returns.
                    string log = Download(form, Ui.Write(dir, "radio-source-4.0.bin", Ui.Source(Random(1000, 6))), f =>
                    {
                        Press(f);
                        MonitoredWorker worker = Ui.Get<MonitoredWorker>(f, "mw");
                        Assert.True(Ui.WaitFor(() => worker.RunState == WorkerRunState.Cancelled, 30));
                    });
                    // Keeps, in log order, the lines that start with "Device", contain "failed" or
                    // start with "Aborted". Three error answers give only two "Try n of 3" lines,
                    // because the third failure ends with "Retries failed." and then the abort
                    // line.
                    Assert.Equal(new[] { "Device responded with error.", "Try 1 of 3 failed. Trying again.",
                        "Device responded with error.", "Try 2 of 3 failed. Trying again.",
                        "Device responded with error.", "Retries failed.", Aborted.Trim() },
                        log.Split(new[] { "\r\n" }, StringSplitOptions.None).Where(l => l.StartsWith("Device") || l.Contains("failed") || l.StartsWith("Aborted")));
                    // After the abort, Download is enabled again for another attempt.
                    Assert.True(Ui.Get<ToolStripSplitButton>(form, "tsbDownload").Enabled);
                    form.Close();
                });
            }
        }

        [Fact]
        public void DownloadWithoutAPortIsRefused()
        {
            Ui.Run(() =>
            {
                MainForm form = Ui.NewForm();
                // No Radio is created here, and the selection is cleared, so no port is picked at
                // all.
                Ui.Get<ComboBox>(Ports(form), "cbPort").SelectedIndex = -1;
                // The refusal must be the last line the press adds to the log.
                Assert.EndsWith("Error: No Comm Port selected\r\n", Download(form, Ui.Write(dir, "radio-dsp-5.0.bin", Random(100, 7))));
                form.Close();
            });
        }

        /// <summary>The port is kept by name, also when it had gone (" - n/a") at close.</summary>
        [Fact]
        public void PickedPortIsSelectedAgainAtTheNextStart()
        {
            // Shared across the Ui.Run calls below, so the second one can watch and close the form
            // made in the first.
            MainForm form = null;
            // The Radio lives only while the first form is made and its port picked; leaving the
            // using block takes the port away.
            using (new Radio(Port))
                Ui.Run(() => form = NewForm());
            Ui.Run(() =>
            {
                // DoEvents inside the condition lets the selector see that the port is gone; once
                // its name ends in " - n/a", Close saves it in that state.
                Assert.True(Ui.WaitFor(() => { Application.DoEvents(); return Ports(form).SelectedName.EndsWith(" - n/a"); }, 10));
                form.Close();
            });
            using (new Radio(Port))
            {
                Ui.Run(() =>
                {
                    // With the port back, a plain Ui.NewForm that picks nothing must select it
                    // again by its saved name.
                    form = Ui.NewForm();
                    Assert.Equal("[Serial] " + Port, Ports(form).SelectedName);
                    form.Close();
                });
            }
        }
    }
}
