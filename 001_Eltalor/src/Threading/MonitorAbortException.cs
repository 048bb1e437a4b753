/*
 * Exception that carries an integer abort reason alongside the usual message; constructors given
 * no reason set Reason to -1.
 */
using System;

namespace Eltalor.Threading
{
    public class MonitorAbortException : Exception
    {
        public MonitorAbortException()
        {
            this.Reason = -1;
        }

        public MonitorAbortException(int reason) : this()
        {
            this.Reason = reason;
        }

        public MonitorAbortException(string message) : base(message) 
        { 
            this.Reason = -1;
        }

        public MonitorAbortException(int reason, string message) : base(message) 
        { 
            this.Reason = reason; 
        }

        /// <summary>
        /// Set only through the constructors.
        /// </summary>
        public int Reason { get; private set; }

    }
}
