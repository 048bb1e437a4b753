/*
 * Measures elapsed time against a millisecond limit with a Stopwatch. Reset restarts timing, Stop
 * freezes it, and IsTimeout reports expiry only while timing runs.
 */
using System.Diagnostics;

namespace Eltalor.Threading
{
    public class Timeout
    {
        public Timeout(int timeoutMs)
        {
            this.Reset(timeoutMs);
        }
        /// <summary>
        /// Does not start timing, so IsTimeout stays false until a Reset.
        /// </summary>
        public Timeout()
        { }

        public void Reset()
        {
            this.sw.Reset();
            if (!this.sw.IsRunning)
                this.sw.Start();
        }
        public void Reset(int timeoutMs)
        {
            this.timeoutMs = timeoutMs;
            this.sw.Reset();
            if (!this.sw.IsRunning)
                this.sw.Start();
        }

        public void Stop()
        {
            this.sw.Stop();
        }

        public bool IsTimeout()
        {
            // Infinite (-1) never expires; after Reset(500), IsTimeout turns true once 500 ms have
            // elapsed.
            return sw.IsRunning && timeoutMs != System.Threading.Timeout.Infinite && sw.ElapsedMilliseconds >= timeoutMs;
        }

        private Stopwatch sw = new Stopwatch();
        private int timeoutMs = 1000;
    }
}
