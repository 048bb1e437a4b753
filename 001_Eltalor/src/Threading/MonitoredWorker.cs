/*
 * Runs a caller's step callback again and again on a thread pool thread until the callback marks
 * the work completed or cancelled, or throws. The Signal handed to the callback writes straight
 * into the owner's flags, percentage and notice queue, which other threads read through RunState,
 * GetPercentage and Messages. Run queues the thread only when no run is spooled, and resets the
 * flags first. When the loop ends, the thread picks Cancelled or Finished, calls the completion
 * callback, then clears isSpooled and sets the final state under lockObj.
 */
using System;
using System.Threading;

namespace Eltalor.Threading
{
    // --- Simple thread worker that can be monitored. ---
    public class MonitoredWorker
    {
        //-----------------------------------------
        public class Signal
        {

            private MonitoredWorker owner;

            public Signal(MonitoredWorker owner)
            {
                this.owner = owner;
            }

            public void QueueMessage(string message)
            {
                // Plain messages only go to the queue; no event is raised.
                this.owner.messages.Enqueue(new Notice(message, NoticeGroup.General));
            }

            public void QueueError(string error)
            {
                var noticeError = new Notice(error, NoticeGroup.Error);
                this.owner.messages.Enqueue(noticeError);
                this.owner.OnError(noticeError);
            }

            public void QueueWarning(string warning)
            {
                var noticeWarning = new Notice(warning, NoticeGroup.Warning);
                this.owner.messages.Enqueue(noticeWarning);
                // Warnings raise the same Error event as errors; the handler tells them apart by
                // the notice's NoticeGroup.
                this.owner.OnError(noticeWarning);
            }

            public void SetCompletion(float value)
            {
                // Clamped to 0..1, then stored as a percentage: 0.42 gives 42, 1.5 gives 100 and
                // -0.2 gives 0.
                if (value > 1)
                    value = 1;
                else if (value < 0)
                    value = 0;	//min value
                this.owner.percentage = value * 100;
            }

            public void Cancel()
            {
                this.Cancel(WorkerCancelReasons.NoCancelReason);
            }

            public void Cancel(WorkerCancelReasons reason)
            {
                // Unlike MonitoredWorker.Cancel, this sets the flag even while cancelLock is held,
                // so the callback can always stop its own run.
                this.owner.isCancel = true;
                this.owner.cancelReason = reason;
            }

            public void Complete()
            {
                this.owner.isCompleted = true;
            }

            public bool IsCancel
            {
                get
                {
                    return this.owner.isCancel;
                }
            }

            public WorkerCancelReasons CancelReason
            {
                get
                {
                    return this.owner.cancelReason;
                }
            }

            public bool IsCompleted
            {
                get
                {
                    return this.owner.isCompleted;
                }
            }

            public void LockCancel()
            {
                // Counts nest: each LockCancel needs its own ReleaseCancel, and while the count is
                // above zero, MonitoredWorker.Cancel from outside is ignored.
                this.owner.cancelLock++;
            }

            public void ReleaseCancel()
            {
                // Stops at zero, so extra releases have no effect.
                if (this.owner.cancelLock > 0)
                    this.owner.cancelLock--;
            }

            public void Revert()
            {
                // When called inside the callback, clearing both flags keeps the WorkerThread loop
                // running even after a Cancel or Complete made earlier in the same step.
                this.owner.isCancel = false;
                this.owner.isCompleted = false;
                this.owner.cancelReason = WorkerCancelReasons.NoCancelReason;
            }

            public NoticeQueue Messages
            {
                get
                {
                    return this.owner.messages;
                }
            }
        }


        //-----------------------------------------
        // member variables

        private NoticeEventHandler errorHandler;  //needs sync
        private bool isCancel;
        private WorkerCancelReasons cancelReason;
        private int cancelLock;
        private bool isCompleted;
        private bool isSpooled;

        private MonitoredWaitCallback worker;
        private CompletionCallback completionCallback;
        private object workerState;

        private WorkerRunState runState;
        private float percentage;
        private NoticeQueue messages = new NoticeQueue();

        private object lockObj = new Object();

        //--------------------------------------------
        // properties

        public enum WorkerCancelReasons
        {
            /// <summary>
            /// The later names are aliases that share these values (NoCancel -1, Others 0, Critical
            /// 1, Retry 2, Owner 3), so an alias and its original compare equal.
            /// </summary>
            NoCancelReason = -1,
            DeviceTimeout,
            DeviceError,
            DeviceUknown,
            UserCancel,
            NoCancel = NoCancelReason,
            Owner = UserCancel,
            Critical = DeviceError,
            Others = DeviceTimeout,
            Retry = DeviceUknown
        };

        //--------------------------------------------
        // constructors

        public MonitoredWorker(MonitoredWaitCallback worker)
        {
            this.worker = worker;
            this.percentage = 0;
            // Reset leaves the worker Idle with no flags set and an empty queue.
            Reset();
        }


        public event NoticeEventHandler Error
        {
            // Synchronized accessors lock the worker instance itself, not lockObj.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { this.errorHandler += value; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { this.errorHandler -= value; }
        }

        //-----------------------------------------
        // member methods

        private void WorkerThread(object state)
        {
            var signal = new Signal(this);

            bool isError = false;
            // Set on the pool thread, so right after Run returns, RunState can still read Idle.
            this.runState = WorkerRunState.Running;

            // Each pass calls the callback once. The loop ends only when the callback, or another
            // thread, sets Complete or Cancel, or when the callback throws.
            while ((!this.isCancel) && (!this.isCompleted) && (!isError))
            {
                try
                {
                    this.worker(state, signal);
                }
                catch (Exception e)
                {
                    // An exception ends the loop after that pass; its notice has empty text and
                    // carries the exception.
                    isError = true;
                    var notice = new Notice("", NoticeGroup.Error, e);
                    this.messages.Enqueue(notice);
                    this.OnError(notice);
                }
            }

            lock (this.lockObj)
            {
                WorkerRunState run;
                // A run that ended by exception without a cancel is reported as Finished; the
                // isError argument of the completion callback marks it.
                if (this.isCancel)
                {
                    run = WorkerRunState.Cancelled;
                }
                else
                {
                    run = WorkerRunState.Finished;
                }

                // Execute callback funciton
                if (this.completionCallback != null)
                {
                    // Runs on the worker thread with lockObj held and isSpooled still true, so a
                    // Run called from inside the callback returns false instead of starting a new
                    // run.
                    this.completionCallback(state, run, isError);
                }

                // Complete the work
                this.isSpooled = false;
                // RunState changes only after the callback returns, so a poller sees Running until
                // then.
                this.runState = run;

                // Clear the percentage
                signal.SetCompletion(0);
            }
        }


        protected void OnError(Notice notice)
        {
            // The local copy keeps an unsubscribe between the null check and the call from leaving
            // a null delegate.
            NoticeEventHandler handler = this.errorHandler;
            if (handler != null) handler(this, notice);
        }

        public float GetPercentage()
        {
            return this.percentage;
        }

        public bool Run(object state)
        {
            return Run(state, null);
        }

        public bool Run(object state, CompletionCallback complete)
        {
            bool result = false;

            lock (this.lockObj)
            {

                // While a run is spooled, Run returns false and changes nothing.
                if (!this.isSpooled)
                {
                    // Reset before queuing clears the last run's flags and notices, so messages
                    // not yet read from that run are dropped.
                    Reset();

                    this.completionCallback = complete;
                    this.workerState = state;

                    if (ThreadPool.QueueUserWorkItem(this.WorkerThread, state))
                    {
                        this.isSpooled = true;
                    }
                    else
                    {
                        // When the pool refuses the item, isSpooled stays false, so a later Run
                        // can try again.
                        throw new Exception("Unable to queue worker method.");
                    }

                    result = this.isSpooled;
                }
            }

            return result;
        }


        private void Reset()
        {
            this.runState = WorkerRunState.Idle;
            this.isCancel = false;
            this.cancelReason = WorkerCancelReasons.NoCancelReason;
            this.isCompleted = false;
            this.cancelLock = 0;
            this.messages.Clear();
        }

        public void Cancel()
        {
            this.Cancel(WorkerCancelReasons.NoCancelReason);
        }

        /// <summary>
        /// Mark the worker as cancelled. The worker pattern implementation is responsible for testing this flag.
        /// </summary>
        public void Cancel(WorkerCancelReasons reason)
        {
            // While Signal.LockCancel holds the count above zero, the request is dropped and the
            // caller gets no sign of it.
            if (this.cancelLock == 0)
            {
                this.isCancel = true;
                this.cancelReason = reason;
            }
        }

        public WorkerCancelReasons CancelReason
        {
            get
            {
                return this.cancelReason;
            }
        }

        /// <summary>
        /// Mark the worker as completed. The worker pattern implementation is responsible for testing this flag.
        /// </summary>
        public void Complete()
        {
            // Only sets the flag; the loop sees it after the current callback call returns.
            this.isCompleted = true;
        }

        /// <summary>
        /// Get the run state of the worker.
        /// </summary>
        public WorkerRunState RunState
        {
            get
            {
                return this.runState;
            }
        }

        public NoticeQueue Messages
        {
            get
            {
                return this.messages;
            }
        }
    }
}
