/*
 * Tests notices and their queues, the state machine, timeouts, the background thread loop and file
 * logging. A notice carries a message, a group and an optional exception. The queue tests check
 * ordering and grouping, and the rest check timing, error handling and the release of files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Eltalor;
using Eltalor.Threading;
using Xunit;

namespace Tests.Core
{
    public class ThreadingTests
    {
        [Fact]
        public void NoticeFormatsItsParts()
        {
            Notice n = new Notice("Disk full", NoticeGroup.Warning);
            // %g and %m stand for the group and the message. With an exception and an empty
            // message, ToString gives the exception's message, and %e and %i give the outer and
            // inner messages.
            Assert.Equal("Warning: Disk full", n.ToString("%g: %m"));
            Notice e = new Notice("", NoticeGroup.Error, new Exception("outer", new Exception("inner")));
            Assert.Equal("outer", e.ToString());
            Assert.Equal("outer / inner", e.ToString("%e / %i"));
        }

        [Fact]
        public void NoticeQueueBuildsNoticesInOrder()
        {
            NoticeQueue q = new NoticeQueue();
            q.Enqueue("first");
            // A string is queued as a General notice, and an exception as an Error notice whose
            // text is the exception's message.
            q.Enqueue(new InvalidOperationException("broken"));
            Assert.Equal(NoticeGroup.General, q.Dequeue().Group);
            Notice n = q.Dequeue();
            Assert.Equal(NoticeGroup.Error, n.Group);
            Assert.Equal("broken", n.ToString());
        }

        [Fact]
        public void NoticeQueueCollectionSortsNoticesByTag()
        {
            NoticeQueueCollection qc = new NoticeQueueCollection();
            Guid port = Guid.NewGuid();
            qc.Enqueue(port, "from port", NoticeGroup.Statistic);
            qc.Enqueue("general");
            // Dequeue with DEFAULT_QUEUE takes only untagged notices, so "general" comes first.
            // Plain Dequeue then finds the tagged one.
            Assert.Equal("general", qc.Dequeue(NoticeQueueCollection.DEFAULT_QUEUE).Message);
            Notice n = qc.Dequeue();
            Assert.Equal("from port", n.Message);
            Assert.Equal(NoticeGroup.Statistic, n.Group);
        }

        [Fact]
        public void StateMachineStepsThroughEntryBodyAndExit()
        {
            List<string> steps = new List<string>();
            // Logs the state and substate, using the substate's integer value to pick E, B or X.
            // It returns the next state: 0 moves to 1 after its body, and any other state stays
            // where it is.
            StateMachine sm = new StateMachine((m, state, sub) =>
            {
                steps.Add(state + " " + "EBX"[(int)sub]);
                return state == 0 && sub == SubState.Body ? 1 : state;
            });
            sm.Reset(0);
            sm.Timeout = 100000;
            // Five calls give entry, body and exit of state 0, then entry and body of state 1, one
            // substate per call. With the large timeout each call returns false.
            for (int i = 0; i < 5; i++)
                Assert.False(sm.StateMachineLoop());
            Assert.Equal(new[] { "0 E", "0 B", "0 X", "1 E", "1 B" }, steps);
            Assert.Equal(1, sm.CurrentState);
            // Setting Timeout to 0 makes the next loop return true.
            sm.Timeout = 0;
            Assert.True(sm.StateMachineLoop());
        }

        [Fact]
        public void TimeoutExpiresAfterItsTime()
        {
            Eltalor.Threading.Timeout t = new Eltalor.Threading.Timeout(30);
            Assert.False(t.IsTimeout());
            // Sleeping twice the 30 ms limit makes the timeout expire, and Stop then makes
            // IsTimeout false again.
            Thread.Sleep(60);
            Assert.True(t.IsTimeout());
            t.Stop();
            Assert.False(t.IsTimeout());
        }

        [Fact]
        public void ThreadLoopRunsUntilCancelledAndSurvivesExceptions()
        {
            int calls = 0;
            ManualResetEvent done = new ManualResetEvent(false);
            Exception caught = null;
            // Returning true keeps the loop going. The second call throws, the exception goes to
            // the handler, and looping continues until the fifth call sets done.
            ThreadLoopSignal signal = ThreadLoop.QueueUserWorkItem(state =>
            {
                if (++calls == 2)
                    throw new Exception("once");
                if (calls == 5)
                    done.Set();
                return true;
            }, e => caught = e);
            Assert.True(done.WaitOne(10000));
            // Cancel stops the loop, and caught holds the one exception that was thrown.
            signal.Cancel();
            Assert.Equal("once", caught.Message);
        }

        [Fact]
        public void FileLoggerReleasesItsFileOnDispose()
        {
            string path = Path.GetTempFileName();
            try
            {
                // New and then Append: the second logger adds to the first one's file, and the
                // "%m" format writes only the message.
                FileLogger log = new FileLogger(path, FileLoggerMode.New);
                log.WriteLine("one");
                log.Dispose();
                log = new FileLogger(path, FileLoggerMode.Append);
                log.Write(new Notice("two", NoticeGroup.General), "%m", LoggerOptions.None);
                log.Dispose();
                string text = File.ReadAllText(path);
                Assert.Contains("one", text);
                Assert.EndsWith("two", text);
                // In Cyclic mode the logger uses a name of its own, in the same folder as path, so
                // that file is deleted separately.
                log = new FileLogger(path, FileLoggerMode.Cyclic);
                log.Dispose();
                File.Delete(log.Name);
                Assert.Equal(Path.GetDirectoryName(path), Path.GetDirectoryName(log.Name));
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
