/******************************************************************************

    Devices/SerialDevice.cs
    -
        Basic Serial Parameters
    -
    v1.0.0.x

******************************************************************************/
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using Eltalor.Text;

namespace Eltalor.IO.Devices
{
    /// <summary>
    /// Reads, queries and writes are forwarded to a querier and writer that only SetPort creates,
    /// so a port must have been set before any of them is called.
    /// </summary>
    public class SerialDevice : IOStream, IIOWriter, IIOQuerier
    {
        public event EventHandler BeforeQuery;

        IOStreamQuerier reader;
        IOStreamWriter writer;

        public SerialDevice()
        {
        }


        /// <summary>
        /// The querier raises Timeout when a query gets no reply within QueryTimeout; this handler
        /// reports that as a failure notice through OnMessage.
        /// </summary>
        void reader_Timeout(object sender, EventArgs e)
        {
            OnMessage(new Notice("Timeout waiting for response.", NoticeGroup.Failure));
        }

        public void Wait(int milliseconds)
        {
            Thread.Sleep(milliseconds);
        }

        /// <summary>
        /// Each port change disposes the previous querier and writer before building a new pair
        /// bound to the new port. A null port only disposes the old pair.
        /// </summary>
        protected override void SetPort(IIOStream port)
        {
            base.SetPort(port);
            if (reader != null)
                reader.Dispose();
            if (writer != null)
                writer.Dispose();
            if (port != null)
            {
                // The timeouts are copied from this object's own fields, so values set before any
                // port existed take effect on the new querier.
                reader = new IOStreamQuerier(port) { QueryTimeout = queryTimeout, InterTimeout = interTimeout };
                writer = new IOStreamWriter(port);
                reader.Timeout += new EventHandler(reader_Timeout);
            }

        }

        protected virtual void OnBeforeQuery()
        {
            if (BeforeQuery != null)
                BeforeQuery(this, EventArgs.Empty);
        }

        #region IIOQuerier Members

        // Kept here as well, so values set before a port exists apply to the reader SetPort makes.
        int queryTimeout = Timeout.Infinite, interTimeout;

        public int QueryTimeout
        {
            get { return queryTimeout; }
            // The value is always kept in the field, and is also pushed to the current querier
            // when one exists.
            set { queryTimeout = value; if (reader != null) reader.QueryTimeout = value; }
        }

        public int InterTimeout
        {
            get { return interTimeout; }
            set { interTimeout = value; if (reader != null) reader.InterTimeout = value; }
        }

        #endregion

        #region IIOWriter Members

        IIOStream IIOWriter.IOStream
        {
            get { return writer.IOStream; }
        }

        public LineEnd WriteTerminator
        {
            get { return writer.WriteTerminator; }
            set { writer.WriteTerminator = value; }
        }

        public void Write(string data)
        {
            writer.Write(data);
        }

        public void WriteLine(string data)
        {
            writer.WriteLine(data);
        }

        public int Write(byte[] data)
        {
            return writer.Write(data);
        }

        #endregion

        #region IIOQuerier Members


        /// <summary>
        /// Every query overload raises BeforeQuery synchronously first, so handlers run before the
        /// query bytes are written and the reply is awaited.
        /// </summary>
        public string Query(string query)
        {
            OnBeforeQuery();
            return reader.Query(query);
        }

        public string Query(string queryData, string pattern)
        {
            OnBeforeQuery();
            return reader.Query(queryData, pattern);
        }

        public string Query(string queryData, Protex pattern)
        {
            OnBeforeQuery();
            return reader.Query(queryData, pattern);
        }

        public int Query(byte[] query, byte[] data, int index, int count)
        {
            OnBeforeQuery();
            return reader.Query(query, data, index, count);
        }

        #endregion

        #region IIOStreamReader Members

        /// <summary>
        /// The explicit IIOWriter and IIOReader implementations each return the stream their own
        /// helper was built on, which is the port passed to SetPort.
        /// </summary>
        IIOStream IIOReader.IOStream
        {
            get { return reader.IOStream; }
        }

        public LineEnd ReadTerminator
        {
            get { return reader.ReadTerminator; }
            set { reader.ReadTerminator = value; }
        }

        public string Read(int count)
        {
            return reader.Read(count);
        }

        public string ReadToEnd()
        {
            return reader.ReadToEnd();
        }

        public string ReadLine()
        {
            return reader.ReadLine();
        }

        public int Read(byte[] buffer, int index, int count)
        {
            return reader.Read(buffer, index, count);
        }

        #endregion


        /// <summary>
        /// The Timeout handler is detached after base disposal. Removing it with a new delegate
        /// works because delegates for the same method and target compare equal.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            if (reader != null)
                reader.Timeout -= new EventHandler(reader_Timeout);
        }
    }
}
