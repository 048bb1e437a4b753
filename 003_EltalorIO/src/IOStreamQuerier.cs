/******************************************************************************

    IOStreamQuerier.cs
    -
        Waitable Io Stream Query
    -
    v0.2.0.0

******************************************************************************/

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Eltalor.Text;
using Timeout = Eltalor.Threading.Timeout;

namespace Eltalor.IO
{
    /// <summary>
    /// Stream Reader with a response capability.
    /// </summary>
    public class IOStreamQuerier : IOStreamReader, IIOQuerier
    {
        /// <summary>
        /// Holds the single pending query: its type, pattern and result, plus the SyncQuery gate.
        /// The calling thread waits on the gate, and the receive path or the spin callback opens
        /// it.
        /// </summary>
        sealed class QueryState
        {
            IOStreamQuerier owner;

            Timeout rxTimeout = new Timeout();
            
            /// <summary>
            /// Starting at -1 means the first spin pass always sees a change, so the quiet-gap
            /// timer is started even when the buffer is empty.
            /// </summary>
            int lastLength = -1;

            object lockObj = new object();

            public QueryState(IOStreamQuerier owner)
            {
                this.owner = owner;

                SyncQuery = new SyncQuery(RxPacketSpinTimer);

                Reset(QueryType.None);
            }

            
            /// <summary>
            /// Called on every spin pass. Each time the buffer length changes, the quiet-gap timer
            /// restarts, so the reply is only taken once no bytes have arrived for InterTimeout ms;
            /// while nothing has come, only QueryTimeout ends the query.
            /// </summary>
            private void RxPacketSpinTimer(object sender, EventArgs e)
            {
                if (lastLength != owner.Buffer.Count)
                {
                    rxTimeout.Reset(owner.InterTimeout);
                }                

                if (rxTimeout.IsTimeout() && owner.Buffer.Count > 0)
                {
                    QueryResult = owner.Buffer.ToArray();
                    Set();
                }

                lastLength = owner.Buffer.Count;
            }

            /// <summary>
            /// Clears the previous result and unsignals the gate. QueryStream calls this before
            /// writing the query, so a fast reply can only complete the new query.
            /// </summary>
            public void Reset(QueryType type)
            {
                QueryResult = Eltalor.IO.IOStream.Empty;
                lastLength = -1;
                Type = type;
                SyncQuery.Reset();
                
            }
      
            /// <summary>
            /// Spin queries poll RxPacketSpinTimer on the caller's thread. Other types block until
            /// DoStreamReceive sets the event. On failure the result becomes IOStream.Empty, and
            /// the type returns to None, so later receive events no longer complete anything.
            /// </summary>
            public bool Wait(int timeout)
            {
                bool retVal = false;

                if (Type == QueryType.Spin)
                {
                    retVal = SyncQuery.Spin(timeout);
                }
                else
                {
                    retVal = SyncQuery.Wait(timeout);
                }

                if (!retVal)
                {
                    QueryResult = Eltalor.IO.IOStream.Empty;
                }
                Type = QueryType.None;
                return retVal;
            }

            public void Set()
            {
                SyncQuery.Set();
            }

            public byte[] QueryResult { get; set; }

            SyncQuery SyncQuery { get; set;}

            public QueryType Type { get; private set;}

            public Protex Pattern {get;set;}
        }

        /// <summary>
        /// Pairs a manual-reset event with a spin flag. Set raises both, so whichever waiting style
        /// is in use ends.
        /// </summary>
        public sealed class SyncQuery
        {
            EventWaitHandle wait;
            Timeout spinTimeout = new Timeout();
            EventHandler spinTrigger;

            bool spinExit;
            
            public SyncQuery(EventHandler spin)
            {
                wait = new EventWaitHandle(false, EventResetMode.ManualReset);
                spinTrigger = spin;
                Reset();
            }

            public void Reset()
            {
                wait.Reset();
                spinExit = false;
            }

            public bool Wait(int timeout)
            {
                return wait.WaitOne(timeout);
            }

            /// <summary>
            /// Calls the trigger about once per SpinWait(1000) until Set is called or the time runs
            /// out, and returns whether Set was called. Locking the wait handle lets only one
            /// spinner run at a time.
            /// </summary>
            public bool Spin(int milliseconds)
            {
                lock (wait)
                {
                    spinTimeout.Reset(milliseconds);
                    while (!spinTimeout.IsTimeout() && !spinExit)
                    {
                        if (spinTrigger != null)
                            spinTrigger(this, EventArgs.Empty);
                        Thread.SpinWait(1000);
                    }
                    return spinExit;
                }
            }

            public void Set()
            {
                spinExit = true;
                wait.Set();
            }
        }

        /// <summary>
        /// Wait takes whatever is buffered at the first receive event. Spin waits for a quiet gap,
        /// and Pattern waits for a match. With None, receive events complete nothing.
        /// </summary>
        private enum QueryType
        {
            Wait,
            Spin,
            Pattern,
            None,
        }

        /// <summary>
        /// The cache is static, so every querier shares it. Each distinct pattern string is turned
        /// into a Protex only once, under the cache's own lock.
        /// </summary>
        private static SortedList<string, Protex> patterns = new SortedList<string, Protex>();

        public event EventHandler Timeout;

        Timeout waitTimeout = new Timeout();
        QueryState query;

        /// <summary>
        /// With InterTimeout at 0 the querier starts in Wait mode, and with QueryTimeout Infinite a
        /// query waits indefinitely for its first reply.
        /// </summary>
        public IOStreamQuerier(IIOStream stream) : base(stream)
        {
            query = new QueryState(this);
            InterTimeout = 0;
            QueryTimeout = System.Threading.Timeout.Infinite;
        }

        public int InterTimeout { get; set; }

        public int QueryTimeout { get; set; }

        /// <summary>
        /// Runs on the receive thread while SyncRecv is held, after the new bytes are appended. A
        /// Wait query completes with everything buffered so far, even if the reply is still
        /// partial.
        /// </summary>
        protected override void DoStreamReceive()
        {
            switch (query.Type)
            {
                case QueryType.Wait:
                    query.QueryResult = Buffer.ToArray();
                    query.Set();
                    break;
                case QueryType.Pattern:
                    if (query.Pattern.Match(Buffer.ToArray(), false))
                    {
                        query.QueryResult = query.Pattern.MatchData;
                        query.Set();
                    }
                    break;
                default:
                    break;
            }
        }


        private Protex GetPattern(string pattern)
        {
            lock (patterns)
            {
                if (patterns.ContainsKey(pattern))
                    return patterns[pattern];
                Protex temp = new Protex(pattern);
                patterns.Add(pattern, temp);
                return temp;
            }
        }

        /// <summary>
        /// Only InterTimeout 0 selects Wait; any other value, negative included, selects Spin.
        /// </summary>
        private QueryType GetQueryType()
        {
            if (InterTimeout == 0)
                return QueryType.Wait;
            return QueryType.Spin;
        }

        protected void OnTimeout()
        {
            if (Timeout != null)
                Timeout(this, EventArgs.Empty);
        }

        /// <summary>
        /// SyncRoot keeps other reads and queries out for the whole exchange. Clearing, resetting
        /// and writing all happen under SyncRecv, so no receive event can be handled between the
        /// reset and the write.
        /// </summary>
        private byte[] QueryStream(QueryType type, byte[] queryData)
        {
            lock (SyncRoot)
            {
                lock (SyncRecv)
                {
                    //empty the buffer, anything in it is old at this point.
                    Buffer.Clear();

                    query.Reset(type);

                    IOStream.Write(queryData, 0, queryData.Length);
                }



                {
                    // The wait is made outside SyncRecv, because the receive handler needs that
                    // lock to append the reply and signal completion.
                    if (query.Wait(QueryTimeout))
                    {
                        lock (SyncRecv)
                        {
                            // Consumes as many bytes from the front of the buffer as the result
                            // holds, so any extra bytes stay for later reads.
                            Buffer.RemoveRange(0, query.QueryResult.Length);
                        }
                    }
                    else
                        OnTimeout();
                }

                // After a timeout this is IOStream.Empty, and Timeout has already been raised.
                return query.QueryResult;
            }

            
        }

        #region IIOStreamQuerier Members

        /// <summary>
        /// At most count bytes are copied, and any excess reply bytes are dropped. For example, a
        /// 10-byte reply with count 4 copies 4 and returns 4.
        /// </summary>
        public int Query(byte[] query, byte[] data, int index, int count)
        {
            byte[] retVal = QueryStream(GetQueryType(), query);
            int tcount = Math.Min(retVal.Length, count);
            Array.Copy(retVal, 0, data, index, tcount);
            return tcount;
        }

        public string Query(string query)
        {
            return QueryStream(GetQueryType(), query.ToBytesAscii()).ToAscii();
        }

        /// <summary>
        /// Fills data from index 0 up to its full length.
        /// </summary>
        public int Query(byte[] query, byte[] data, string pattern)
        {
            return Query(query, data, 0, data.Length, GetPattern(pattern));
        }

        /// <summary>
        /// The pattern is stored on the shared query state under SyncRoot, held until the query ends.
        /// </summary>
        public int Query(byte[] queryData, byte[] data, int index, int count, Protex pattern)
        {
            lock (SyncRoot)
            {
                query.Pattern = pattern;

                byte[] retVal = QueryStream(QueryType.Pattern, queryData);
                int tcount = Math.Min(retVal.Length, count);
                Array.Copy(retVal, 0, data, index, tcount);
                return tcount;
            }
        }

        public string Query(string queryData, string pattern)
        {
            return Query(queryData, GetPattern(pattern));
        }

        /// <summary>
        /// Monitor locks are re-entrant, so QueryStream can take SyncRoot again on this thread.
        /// Holding it here keeps another query from replacing the pattern before this one ends.
        /// </summary>
        public string Query(string queryData, Protex pattern)
        {
            lock (SyncRoot)
            {
                query.Pattern = pattern;
                return QueryStream(QueryType.Pattern, queryData.ToBytesAscii()).ToAscii();
            }
        }



        #endregion
    }
}
