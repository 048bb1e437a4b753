/*
 * Delegates for a thread loop body that returns a bool and for reporting exceptions.
 */
using System;


namespace Eltalor.Threading
{
    public delegate bool ThreadLoopDelegate(object state);
    public delegate void ThreadLoopExceptionDelegate(System.Exception e);
}
