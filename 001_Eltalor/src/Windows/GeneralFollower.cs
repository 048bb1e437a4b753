using System;
using System.Windows.Forms;
using Eltalor.Threading;

namespace Eltalor.Windows
{
    /// <summary>
    /// Polls a MonitoredWorker on the shared timer and turns its state and queued notices into
    /// Progress and Message events.
    /// </summary>
    public class GeneralFollower : IFollower
    {
        private GeneralMessageEvent messageHandler;
        public event GeneralMessageEvent Message
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { this.messageHandler += value; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { this.messageHandler -= value; }
        }
        private ProgressChangeEvent progressHandler;
        public event ProgressChangeEvent Progress
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { this.progressHandler += value; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { this.progressHandler -= value; }
        }
        private MonitoredWorker worker;
        private bool isIdle;

        //lock sync object
        private object lockObj = new Object();

        /// <param name="interval">the interval value should be set to be same as the global timer.</param>
        public GeneralFollower(int interval, TimerEventPump pump)
        {
            // The pump calls timer_Tick at the given interval, so events are raised on the pump's
            // thread.
            pump.Add(interval, new EventHandler(this.timer_Tick), this, EventArgs.Empty);
            this.isIdle = true;
        }

        public void Follow(MonitoredWorker worker)
        {
            lock (this.lockObj)
            {
                this.worker = worker;
                // Cleared on Follow, so a run that ends between two ticks is still reported.
                this.isIdle = false;
            }
        }

        //emitted when the IntervalTimer fired.
        private void timer_Tick(object sender, EventArgs e)
        {
            if (this.worker != null)
            {
                lock (this.lockObj)
                {
                    //---Report the progress
                    if (this.worker.RunState == WorkerRunState.Running)
                    {
                        this.isIdle = false;
                        if (this.progressHandler != null) this.progressHandler(this, this.worker.RunState, this.worker.GetPercentage());
                    }
                    else if ((this.worker.RunState == WorkerRunState.Finished) || (this.worker.RunState == WorkerRunState.Cancelled))
                    {
                        // isIdle makes the zero progress report fire once per run, not on every
                        // tick; a worker not started yet (Idle) has not ended.
                        if (!isIdle)
                        {
                            if (this.progressHandler != null) this.progressHandler(this, this.worker.RunState, 0);
                            this.isIdle = true;
                        }
                    }

                    //---Report the notices queued by the worker, at most 10 entries each period.
                    //   The remaining notices stay in the queue until the next period.
                    int count = 10;
                    while ((this.worker.Messages.Count > 0) && (count-- > 0))
                    {
                        // When there is no handler the notice is still dequeued and dropped, so
                        // the queue cannot grow unbounded.
                        Notice notice = this.worker.Messages.Dequeue();
                        if (this.messageHandler != null) this.messageHandler(this, notice);
                    }
                }
            }
        }
    }
}
