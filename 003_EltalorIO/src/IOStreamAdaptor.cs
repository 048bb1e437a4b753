/******************************************************************************

    IOStreamAdaptor.cs
    -
        Adaptor for IIOStream Layers.
    -
    v0.2.0.0

******************************************************************************/

using System;
using System.Collections.Generic;
using System.IO;

namespace Eltalor.IO
{
    /// <summary>
    /// Turns the pushed data of an IIOStream into a pull-style Stream. The Receive event queues
    /// bytes until Read takes them, and writes go straight to the wrapped stream. Seeking is not
    /// supported, so Position and Seek report 0.
    /// </summary>
    public class IOStreamAdaptor : Stream, IDisposable
    {
        IIOStream ioStream;

        Queue<byte> rxData = new Queue<byte>();

        object lockObj = new object();

        public IOStreamAdaptor(IIOStream layer)
        {
            ioStream = layer;

            ioStream.Receive += new DataReceiverEvent(layer_Receive);
        }

        void layer_Receive(object sender, byte[] data)
        {
            // The same lock is taken by Read, so queuing and dequeuing never interleave on the
            // queue.
            lock (lockObj)
            {
                for (int i = 0; i < data.Length; i++)
                    rxData.Enqueue(data[i]);
            }
        }

        #region Stream overrides

        public override bool CanRead
        {
            get { return true; }
        }

        public override bool CanSeek
        {
            get { return false; }
        }

        public override bool CanWrite
        {
            get { return true; }
        }

        public override void Flush()
        {
        }

        /// <summary>
        /// Length is only the count of received bytes still waiting to be read, and it drops as
        /// Read consumes them.
        /// </summary>
        public override long Length
        {
            get { return rxData.Count; }
        }

        public override long Position
        {
            get
            {
                return 0;
            }
            set
            {
            }
        }

        /// <summary>
        /// Read returns 0 at once when nothing is queued instead of blocking. Otherwise it copies
        /// bytes in arrival order. For example, with 5 bytes queued and count 3, it returns 3 and
        /// leaves 2 queued.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            int i = 0;

            if (rxData.Count == 0)
                return 0;

            lock (lockObj)
            {
                for (; i < count && rxData.Count > 0; i++)
                {
                    buffer[offset + i] = rxData.Dequeue();
                }
            }            

            return i;
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            return 0;
        }

        public override void SetLength(long value)
        {
        }

        /// <summary>
        /// Writes bypass the receive queue completely.
        /// </summary>
        public override void Write(byte[] buffer, int offset, int count)
        {
            ioStream.Write(buffer, offset, count);
        }

        /// <summary>
        /// Removes the receive handler, after which bytes sent by the stream are no longer queued.
        /// Close and both Dispose calls end here.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            ioStream.Receive -= new DataReceiverEvent(layer_Receive);
            base.Dispose(disposing);
        }

        public IIOStream IOStream
        {
            get { return ioStream; }
        }

        #endregion

    }
}
