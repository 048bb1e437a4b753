/******************************************************************************

    IOStreamReader.cs
    -
        Queue Based stream IO
    -
    v0.2.0.0

******************************************************************************/

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Eltalor.IO
{
    /// <summary>
    /// Every byte pushed by the stream is kept in a list, and the read methods consume it from the
    /// front. SyncRecv guards the list against the receive handler, and SyncRoot serializes
    /// readers. Reads take SyncRoot and then SyncRecv, always in that order.
    /// </summary>
    public class IOStreamReader : IIOReader
    {
        List<byte> rxBuffer = new List<byte>();
        object lockObj = new object();
        object recLock = new object();


        public IOStreamReader(IIOStream stream)
        {
            this.IOStream = stream;
            this.IOStream.Receive += new DataReceiverEvent(IOStream_Receive);
        }

        /// <summary>
        /// DoStreamReceive runs while SyncRecv is still held, so a subclass sees the buffer with
        /// the new bytes, and no reader can remove bytes in between.
        /// </summary>
        void IOStream_Receive(object sender, byte[] data)
        {
            lock (SyncRecv)
            {
                //keep all the data in a rx buffer.
                rxBuffer.AddRange(data);
                DoStreamReceive();
            }
        }

        protected virtual void DoStreamReceive()
        {

        }

        #region IIOStreamReader Members

        public IIOStream IOStream { get; private set; }

        public LineEnd ReadTerminator { get; set; }

        /// <summary>
        /// Subclasses that touch the buffer must hold SyncRecv, as the receive handler changes it
        /// on another thread.
        /// </summary>
        protected List<byte> Buffer
        {
            get { return rxBuffer; }
        }

        public object SyncRoot
        {
            get { return lockObj; }
        }

        public object SyncRecv { get { return recLock; } }

        

        /// <summary>
        /// Returns fewer than count characters when less is buffered, and an empty string when
        /// nothing is.
        /// </summary>
        public string Read(int count)
        {
            lock (SyncRoot)
            {
                lock (SyncRecv)
                {
                    byte[] temp = rxBuffer.Take(count).ToArray();
                    rxBuffer.RemoveRange(0, temp.Length);
                    return temp.ToAscii();
                }
            }
        }

        /// <summary>
        /// Returns -1 on an empty buffer, as Stream.ReadByte does.
        /// </summary>
        public int ReadByte()
        {
            lock (SyncRoot)
            {
                lock (SyncRecv)
                {
                    if (rxBuffer.Count == 0)
                        return -1;

                    byte[] temp = rxBuffer.Take(1).ToArray();
                    rxBuffer.RemoveRange(0, 1);
                    return temp[0];
                }
            }
        }

        public string ReadToEnd()
        {
            lock (SyncRoot)
            {
                lock (SyncRecv)
                {
                    var temp = rxBuffer.ToArray();
                    rxBuffer.Clear();
                    return temp.ToAscii();
                }
            }
        }

        /// <summary>
        /// Returns the text before the first terminator and takes it and the terminator out of the
        /// buffer, so successive calls return successive lines. If no terminator is found, it
        /// returns all buffered text and removes nothing. A lone '\r' under CRLF is kept as part
        /// of the line.
        /// </summary>
        public string ReadLine()
        {

            StringBuilder sb = new StringBuilder();

            lock (SyncRoot)
            {
                lock (SyncRecv)
                {
                    switch (ReadTerminator)
                    {
                        case LineEnd.CR:
                            for (int i = 0; i < rxBuffer.Count; i++)
                            {
                                if (rxBuffer[i] == '\r')
                                    break;
                                else
                                    sb.Append(Convert.ToChar(rxBuffer[i]));
                            }
                            break;
                        case LineEnd.LF:
                            for (int i = 0; i < rxBuffer.Count; i++)
                            {
                                if (rxBuffer[i] == '\n')
                                    break;
                                else
                                    sb.Append(Convert.ToChar(rxBuffer[i]));
                            }
                            break;
                        case LineEnd.CRLF:
                            for (int i = 0; i < rxBuffer.Count; i++)
                            {
                                if (rxBuffer[i] == '\r')
                                {
                                    if (i < rxBuffer.Count - 1 && rxBuffer[i + 1] == '\n')
                                        break;
                                    else
                                        sb.Append(Convert.ToChar(rxBuffer[i]));
                                }
                                else
                                    sb.Append(Convert.ToChar(rxBuffer[i]));
                            }
                            break;
                    }
                    // The text is shorter than the buffer only when a loop stopped at a
                    // terminator. For example, buffer "AB\r\nC" under CRLF gives "AB", removes 4
                    // bytes and leaves "C".
                    if (sb.Length < rxBuffer.Count)
                        rxBuffer.RemoveRange(0, sb.Length + (ReadTerminator == LineEnd.CRLF ? 2 : 1));
                    return sb.ToString();
                }
            }
        }

        /// <summary>
        /// The count is clipped to what is buffered. For example, with 3 bytes buffered and count
        /// 10, it copies 3 and returns 3.
        /// </summary>
        public int Read(byte[] buffer, int index, int count)
        {
            lock (SyncRoot)
            {
                lock (SyncRecv)
                {
                    count = Math.Min(count, rxBuffer.Count);
                    Array.Copy(rxBuffer.ToArray(), 0, buffer, index, count);
                    rxBuffer.RemoveRange(0, count);
                    return count;
                }
            }
        }

        #endregion

        /// <summary>
        /// Only detaches from the stream; bytes already buffered remain readable.
        /// </summary>
        public virtual void Dispose()
        {
            this.IOStream.Receive -= new DataReceiverEvent(IOStream_Receive);
        }
    }
}
