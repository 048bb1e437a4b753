/*
 * Schedules callbacks to run on a Windows Forms timer, either once after an optional delay or
 * repeatedly at a fixed interval in milliseconds. TimerEventPump turns each request into a
 * TimerEvent and hands it to its single TimerSection, keeping lookup maps so repeating callbacks
 * can later be cancelled by the same handler or delegate. TimerSection owns the timer, keeps a
 * running millisecond count in Ticks, and on every tick asks each TimerEvent whether it is due,
 * runs it, and drops one-shot events afterwards. A TimerEvent measures its due time against its
 * parent section's Ticks, so it must be attached through TimerSection.Add before Expired is
 * called.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using System.Collections.Generic;

namespace Eltalor.Windows
{
    public class TimerEventPump
    {
        TimerSection mSection;
        bool mAutoAdjust = true;

        /// <summary>
        /// Maps a caller's EventHandler to the wrapper delegate built for it, so
        /// Remove(EventHandler) can find the TimerEvent; only repeating entries (interval other
        /// than -1) are recorded here.
        /// </summary>
        Dictionary<EventHandler, EventPumpDelegate> mHandlers = new Dictionary<EventHandler, EventPumpDelegate>();
        /// <summary>
        /// Maps each delegate to its TimerEvent for removal; Dictionary.Add throws
        /// ArgumentException if the same delegate is registered again while still present.
        /// </summary>
        Dictionary<EventPumpDelegate, TimerEvent> mDelegates = new Dictionary<EventPumpDelegate, TimerEvent>();

        public TimerEventPump(bool autoadjust)
        {
            mAutoAdjust = autoadjust;
            mSection = new TimerSection(autoadjust);
        }

        public void Enqueue(EventHandler handler, object sender, EventArgs args)
        {
            Enqueue(0, handler, sender, args);
        }
        /// <summary>
        /// Interval -1 marks a one-shot: it is never entered in the removal maps, and Execute
        /// reports it finished after its first run.
        /// </summary>
        public void Enqueue(int delay, EventHandler handler, object sender, EventArgs args)
        {
            Add(delay, -1, handler, sender, args);
        }
        public void Enqueue(EventPumpDelegate del, params object[] param)
        {
            Enqueue(0, del, param);
        }
        public void Enqueue(int delay, EventPumpDelegate del, params object[] param)
        {
            Add(delay, -1, del, param);
        }


        public void Add(int interval, EventHandler handler, object sender, EventArgs args) { Add(0, interval, handler, sender, args); }
        public void Add(int interval, EventPumpDelegate del, params object[] param) { Add(0, interval, del, param); }

        public void Add(int delay, int interval, EventHandler handler, object sender, EventArgs args)
        {
            // Adapts the EventHandler to the params-array delegate: the sender travels as param[0]
            // and the EventArgs as param[1], matching the argument order passed to Add below.
            EventPumpDelegate wrapper = new EventPumpDelegate((param) => { handler(param[0], (EventArgs)param[1]); });

            if (interval != -1)
            {
                mHandlers.Add(handler, wrapper);
            }

            Add(delay, interval, wrapper, sender, args);
        }
        public void Add(int delay, int interval, EventPumpDelegate del, params object[] param)
        {
            TimerEvent wrapper = new TimerEvent(del, interval, delay, param);
            if (interval != -1)
            {
                mDelegates.Add(del, wrapper);
            }
            mSection.Add(wrapper);
            if (interval <= 0)
            {
                mSection.Trigger();
            }
        }

        /// <summary>
        /// Only handlers registered with a repeating interval are found here; one-shot handlers
        /// from Enqueue were never mapped, so the call does nothing for them.
        /// </summary>
        public void Remove(EventHandler handler)
        {
            if (mHandlers.ContainsKey(handler))
            {
                Remove(mHandlers[handler]);
                mHandlers.Remove(handler);
            }
        }
        public void Remove(EventPumpDelegate del)
        {
            if (mDelegates.ContainsKey(del))
            {
                TimerEvent wrapper = mDelegates[del];
                // Removes the event from the section it was attached to, reached through the
                // Parent that TimerSection.Add set.
                wrapper.Parent.Remove(wrapper);
                mDelegates.Remove(del);
            }
        }

        public void Dispose()
        {
            mSection.Dispose();
        }
    }

    /// <summary>
    /// Holds one scheduled callback with its arguments and timing, all measured in the parent
    /// section's Ticks.
    /// </summary>
    class TimerEvent
    {
        EventPumpDelegate mCallback;

        long mLastTick;
        TimerSection mParent;

        public event EventPumpDelegate Event
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { mCallback += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { mCallback -= value; }
        }

        public TimerEvent(EventPumpDelegate del, int interval, int delay, object[] parameters)
        {
            mCallback = del;
            Interval = interval;
            Delay = delay;
            Parameters = parameters;
        }

        public object[] Parameters { get; private set; }

        public int Interval { get; set; }
        public int Delay { get; private set; }

        internal TimerSection Parent
        {
            get { return mParent; }
            set
            {
                mParent = value;
                // Attaching resets the reference point: with no delay mLastTick is the current
                // Ticks, so the first Expired check passes Interval later; with a delay the
                // reference is pushed into the future. Example: attached at Ticks 1000 with Delay
                // 200 and Interval -1, mLastTick becomes 1200 and Expired first returns true at
                // Ticks 1199.
                mLastTick = mParent.Ticks;
                if (Delay > 0)
                {
                    mLastTick = mParent.Ticks + Delay;
                }
            }
        }

        public bool Expired()
        {
            bool result = false;
            // Expired also moves the reference to the current Ticks, so an event with Interval 100
            // fires about every 100 ms of accumulated Ticks, the exact spacing depending on when
            // timer ticks land.
            if (mParent.Ticks - mLastTick >= Interval)
            {
                result = true;
                mLastTick = mParent.Ticks;
            }
            return result;
        }

        /// <summary>
        /// Milliseconds of Ticks left until Expired returns true.
        /// </summary>
        public long Remaining { get { return mLastTick + Interval - mParent.Ticks; } }

        public bool Execute()
        {
            mCallback(Parameters);
            // A non-positive interval marks a one-shot, so the true result tells the section to
            // drop the event.
            if (Interval <= 0) 
            { 
                return true; 
            }
            return false;
        }
    }

    class TimerSection : IDisposable
    {
        /// <summary>
        /// Timer period used when the list is empty or its first event has no positive interval.
        /// </summary>
        static int DEFAULT_INTERVAL = 20;

        Timer mTimer;

        /// <summary>
        /// mTicks is the running millisecond total up to the last tick, and Ticks adds the time
        /// since; mLastTick and mNowTick hold the previous and current Environment.TickCount
        /// readings.
        /// </summary>
        long mTicks;
        int mLastTick;
        int mNowTick;

        List<TimerEvent> mEvents = new List<TimerEvent>();

        object mLockObj = new object();

        public TimerSection(bool autoadjust)
        {
            AutoAdjust = autoadjust;
            mTimer = new Timer();
            // Starts at 500 ms; the first tick replaces this with a period computed from the
            // events.
            mTimer.Interval = 500;
            mLastTick = System.Environment.TickCount;
            mTimer.Tick += new EventHandler(OnTimerTick);
            mTimer.Start();
        }

        public void Add(TimerEvent te)
        {
            lock (mLockObj)
            {
                // Parent must be set before the event becomes visible to the tick handler, because
                // Expired reads Parent.Ticks.
                te.Parent = this;
                mEvents.Add(te);
            }
        }
        public void Remove(TimerEvent te)
        {
            lock (mLockObj)
            {
                mEvents.Remove(te);
            }
        }

        /// <summary>
        /// Brings the next tick forward, so a newly added one-shot event does not wait out the
        /// current period; that tick then sets the period again.
        /// </summary>
        public void Trigger()
        {
            mTimer.Interval = 1;
        }

        void OnTimerTick(object sender, EventArgs e)
        {
            // A Windows Forms timer raises Tick on the thread running the message loop, so every
            // callback runs on the interface thread.
            mNowTick = System.Environment.TickCount;

            // Adds the milliseconds elapsed since the last tick; the int difference wraps with
            // TickCount, so it stays right when TickCount passes int.MaxValue. mLastTick
            // starts at the TickCount of construction, so Ticks counts from there.
            mTicks += mNowTick - mLastTick;
            mLastTick = mNowTick;

            TimerEvent[] list;
            lock (mLockObj)
            {
                // Works on a snapshot so callbacks can add or remove events during the loop
                // without disturbing the iteration.
                list = mEvents.ToArray();
            }

            // Starting period: the first event's interval if positive, otherwise 20 ms.
            int interval = list.Length > 0 && list[0].Interval > 0 ? list[0].Interval : DEFAULT_INTERVAL;

            for (int i = 0; i < list.Length; i++)
            {
                // The && means Execute runs only when Expired is true, and Expired has already
                // moved the event's reference time.
                if (list[i].Expired() && list[i].Execute())
                {
                    Remove(list[i]);
                }
                else if (list[i].Interval <= 0 && list[i].Remaining < interval)
                {
                    // A one-shot still waiting out its delay brings the next tick forward to it;
                    // at least 1 ms, as Ticks may have reached it since Expired was checked.
                    interval = Math.Max(1, (int)list[i].Remaining);
                }

                // With AutoAdjust on, the timer is sped up to the smallest positive interval seen.
                // Example: events with intervals 100 and 50 start the period at 100, then the
                // second sets the timer to 50 ms.
                if (AutoAdjust && list[i].Interval > 0 && list[i].Interval < interval)
                {
                    mTimer.Interval = list[i].Interval;
                    interval = mTimer.Interval;
                }
            }

            // Applies the chosen period when it differs; for example, an empty list switches the
            // initial 500 ms to 20 ms.
            if (interval != mTimer.Interval)
            {
                mTimer.Interval = interval;
                mTimer.Start();
            }
        }

        public long Ticks { get { return mTicks + (System.Environment.TickCount - mLastTick); } }
        public bool AutoAdjust { get; set; }

        public void Dispose()
        {
            mTimer.Stop();
            mTimer.Dispose();
        }
    }
}
