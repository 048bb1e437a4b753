/*
 * Tests the timer-driven event pump, worker progress reporting, the serial port list box,
 * owner-drawn combo-box columns and RTF syntax highlighting. They run on the test thread with no
 * form shown: PumpUntil keeps calling Application.DoEvents so the pump's timer messages are
 * dispatched, and gives up after 15 seconds. The "Gui" collection groups these tests so xUnit does
 * not run them in parallel with each other. The drawing tests paint into bitmaps and compare maps
 * of dark and light pixels rather than exact images.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Eltalor;
using Eltalor.Threading;
using Eltalor.Windows;
using Eltalor.Windows.Forms;
using Eltalor.Windows.Forms.Editor;
using Xunit;

namespace Tests.Core
{
    [Collection("Gui")]
    public class FormsTests
    {
        // The thread takes its message queue before a test starts a pump's timer (see Ui).
        public FormsTests() { Application.DoEvents(); }

        /// <summary>
        /// Pumps window messages with a 5 ms sleep between rounds until done holds or 15 s pass.
        /// The last call to done gives the result, so a success that comes just at the limit still
        /// counts.
        /// </summary>
        static bool PumpUntil(Func<bool> done)
        {
            Stopwatch sw = Stopwatch.StartNew();
            while (!done() && sw.ElapsedMilliseconds < 15000)
            {
                Application.DoEvents();
                Thread.Sleep(5);
            }
            return done();
        }

        [Fact]
        public void TimerEventPumpRunsOneShotsAfterTheirDelay()
        {
            TimerEventPump pump = new TimerEventPump(true);
            Stopwatch sw = Stopwatch.StartNew();
            long now = -1, later = -1;
            // A repeating 1000 ms event is registered alongside the one-shots, and the delayed
            // one-shot must still fire between 580 and 900 ms.
            pump.Add(1000, (s, e) => { }, null, EventArgs.Empty);
            pump.Enqueue(600, (s, e) => later = sw.ElapsedMilliseconds, null, EventArgs.Empty);
            // Enqueue without a delay must run at least 300 ms before the 600 ms one-shot.
            pump.Enqueue((s, e) => now = sw.ElapsedMilliseconds, null, EventArgs.Empty);
            Assert.True(PumpUntil(() => later >= 0));
            pump.Dispose();
            Assert.InRange(later, 580, 900);
            Assert.InRange(now, 0, later - 300);
        }

        [Fact]
        public void TimerEventPumpTimesAnEventAddedLaterFromItsAdding()
        {
            TimerEventPump pump = new TimerEventPump(true);
            Stopwatch sw = Stopwatch.StartNew();
            // Pumps for 1.2 s first, so the event is added to a pump that has already been running
            // for a while.
            PumpUntil(() => sw.ElapsedMilliseconds > 1200);
            long first = -1;
            sw.Restart();
            // first is recorded only once. It must be near 300 ms after the Add, between 250 and
            // 700, which shows the delay is counted from the Add and not from the pump's start.
            pump.Add(300, (s, e) => { if (first < 0) first = sw.ElapsedMilliseconds; }, null, EventArgs.Empty);
            Assert.True(PumpUntil(() => first >= 0));
            pump.Dispose();
            Assert.InRange(first, 250, 700);
        }

        [Fact]
        public void GeneralFollowerReportsWorkerProgressAndMessages()
        {
            TimerEventPump pump = new TimerEventPump(true);
            GeneralFollower follower = new GeneralFollower(20, pump);
            List<string> seen = new List<string>();
            ManualResetEvent running = new ManualResetEvent(false);
            GeneralMessageEvent onMessage = (s, n) => seen.Add(n.Group + " " + n.Message);
            follower.Message += onMessage;
            follower.Progress += (s, state, perc) =>
            {
                seen.Add(state + " " + perc);
                if (state == WorkerRunState.Running)
                    running.Set();
            };
            // The worker blocks until the Progress handler has seen the Running state. This makes
            // the 50 percent report arrive before the error and the completion.
            MonitoredWorker worker = new MonitoredWorker((state, signal) =>
            {
                signal.QueueMessage("step " + state);
                signal.SetCompletion(0.5f);
                running.WaitOne(10000);
                signal.QueueError("late");
                signal.Complete();
            });
            string errors = "";
            worker.Error += (s, n) => errors += n.Message;
            follower.Follow(worker);
            // Run(1) passes 1 as the state, which appears in the "step 1" message.
            Assert.True(worker.Run(1));
            Assert.True(PumpUntil(() => seen.Contains("Finished 0")));
            // With the Message handler removed, a queued message must still be taken off the
            // worker's queue.
            follower.Message -= onMessage;
            worker.Messages.Enqueue("unheard");
            Assert.True(PumpUntil(() => worker.Messages.Count == 0));
            pump.Dispose();
            // The error reaches both the worker's Error event and the follower's Message event,
            // under the Error group.
            Assert.Equal("late", errors);
            Assert.Contains("Running 50", seen);
            Assert.Contains("General step 1", seen);
            Assert.Contains("Error late", seen);
        }

        [Fact]
        public void SerialComboBoxFollowsThePortList()
        {
            // Symlinking a name under /dev to /dev/null creates a fake serial device, which needs
            // the ln tool and write access to /dev.
            string name = "/dev/ttyUSBcore";
            TimerEventPump pump = new TimerEventPump(true);
            SerialComboBox box = new SerialComboBox();
            box.EventPump = pump;
            try
            {
                Process.Start("ln", "-sf /dev/null " + name).WaitForExit();
                // The box checks the port list through its pump, so the name should appear and
                // disappear without any other call.
                Assert.True(PumpUntil(() => box.Items.Contains(name)));
                File.Delete(name);
                Assert.True(PumpUntil(() => !box.Items.Contains(name)));
            }
            finally
            {
                // Runs in finally, so the link and the pump are cleaned up even when an assertion
                // fails.
                File.Delete(name);
                box.EventPump = null;
                pump.Dispose();
            }
        }

        /// <summary>
        /// Exposes the protected OnDrawItem. Draw replaces the items with one entry and paints it
        /// into a 200x20 bitmap cleared to black, asking for black text on a white background.
        /// </summary>
        class ShownColumns : ColumnComboBox
        {
            public Bitmap Draw(string item)
            {
                Items.Clear();
                Items.Add(item);
                Bitmap bmp = new Bitmap(200, 20);
                using (Graphics g = Graphics.FromImage(bmp))
                {
                    g.Clear(Color.Black);
                    OnDrawItem(new DrawItemEventArgs(g, Font, new Rectangle(0, 0, 200, 20), 0, DrawItemState.NoFocusRect, Color.Black, Color.White));
                }
                return bmp;
            }
        }

        /// <summary>
        /// Turns each pixel into '#' for dark or '.' for light, row by row, giving a string that
        /// can compare two drawings.
        /// </summary>
        static string Pixels(Bitmap bmp)
        {
            char[] dark = new char[bmp.Width * bmp.Height];
            for (int i = 0; i < dark.Length; i++)
                dark[i] = bmp.GetPixel(i % bmp.Width, i / bmp.Width).GetBrightness() < 0.5 ? '#' : '.';
            return new string(dark);
        }

        [Fact]
        public void ColumnComboBoxPaintsItsBackgroundAndOnlyTheFirstColumn()
        {
            ShownColumns box = new ShownColumns();
            // The map must contain both '#' and '.': light background pixels and dark text. Adding
            // ";CDEFGH" must not change a single pixel, so only the text before the separator is
            // drawn.
            string first = Pixels(box.Draw("AB"));
            Assert.Contains("#", first);
            Assert.Contains(".", first);
            Assert.Equal(first, Pixels(box.Draw("AB;CDEFGH")));
        }

        [Fact]
        public void HighlightManagerColoursWordsAndRegexMatches()
        {
            // Delimiters split the text into words, and text that no descriptor matches gets
            // ForeColor.
            HighlightManager hm = new HighlightManager { Delimiters = " \n", ForeColor = Color.Green };
            hm.Add(new WordHighlightDescriptor(Color.Blue, "Serif", FontStyle.Bold, false, "int"));
            hm.Add(new RegexHighlightDescriptor(Color.Red, null, FontStyle.Regular, "^[0-9]+$"));
            RichTextBox rtb = new RichTextBox();
            rtb.Rtf = hm.Format("int x 42\nend");
            Assert.Equal("int x 42\nend", rtb.Text);
            Color[] colours = new Color[3];
            // Offsets 0, 4 and 6 fall in "int", "x" and "42". Their colours must be blue for the
            // word, green as the default, and red for the regex match.
            int[] at = { 0, 4, 6 };
            for (int i = 0; i < 3; i++)
            {
                rtb.Select(at[i], 1);
                colours[i] = rtb.SelectionColor;
            }
            Assert.Equal(new[] { Color.Blue.ToArgb(), Color.Green.ToArgb(), Color.Red.ToArgb() }, Array.ConvertAll(colours, c => c.ToArgb()));
            // Braces and backslashes are RTF control characters, so they must come through escaped
            // and show as plain text.
            rtb.Rtf = hm.Format("{a}\n\\b\nint\n{c}", 7, 10);
            Assert.Equal("{a}\n\\b\nint\n{c}", rtb.Text);
            // A single 1500-character word must be written intact.
            string line = new string('a', 1500);
            rtb.Rtf = hm.Format(line);
            Assert.Equal(line, rtb.Text);
            rtb.Dispose();
        }

        [Fact]
        public void HighLightDescriptorCollectionRaisesChangedOnEachChange()
        {
            // Created through Activator with nonPublic set to true.
            HighLightDescriptorCollection list = (HighLightDescriptorCollection)Activator.CreateInstance(typeof(HighLightDescriptorCollection), true);
            int changed = 0;
            list.Changed += (s, e) => changed++;
            HighlightDescriptor hd = new WordHighlightDescriptor(Color.Blue, null, FontStyle.Bold, false, "int");
            list.Add(hd);
            list.Remove(hd);
            // Add and Remove must each raise Changed once.
            Assert.Equal(2, changed);
        }

        [Fact]
        public void HighlightManagerFormatsAlikeAfterSaveAndLoad()
        {
            // The font, back colour and three kinds of descriptor all go into Save.
            HighlightManager hm = new HighlightManager { Delimiters = " \n", Font = new Font(FontFamily.GenericSerif, 12), BackColor = Color.Ivory };
            hm.Add(new WordHighlightDescriptor(Color.Blue, "Serif", FontStyle.Bold, false, "int"));
            hm.Add(new RegexHighlightDescriptor(Color.Red, null, FontStyle.Regular, "^[0-9]+$"));
            hm.Add(new BoundHighlightDescriptor(Color.Gray, null, FontStyle.Italic, "/*", "*/"));
            string text = "int x /* 1 */ 42";
            string rtf = hm.Format(text);
            MemoryStream ms = new MemoryStream();
            hm.Save(ms);
            HighlightManager back = new HighlightManager();
            // back starts with a descriptor of its own. After Load, its output must equal the
            // original exactly, so that descriptor must no longer have any effect.
            back.Add(new WordHighlightDescriptor(Color.Red, null, FontStyle.Regular, false, "x"));
            back.Load(ms);
            Assert.Equal(rtf, back.Format(text));
        }
    }
}
