/*
 * Turns strings and byte arrays into writes on an IIOStream. WriteLine adds the chosen line
 * ending, which is CR unless changed, and a small extension sends a single byte.
 */
using System;

namespace Eltalor.IO
{
    public class IOStreamWriter : IIOWriter, IDisposable
    {
        public IOStreamWriter(IIOStream stream)
        {
            IOStream = stream;
            WriteTerminator = LineEnd.CR;
        }

        #region IIOWriter Members

        public IIOStream IOStream { get; private set; }
        public LineEnd WriteTerminator { get; set; }

        public void Write(string data)
        {
            // The count passed is the string's character count, not the length of the converted
            // byte array.
            IOStream.Write(data.ToBytesAscii(), 0, data.Length);
        }

        public void WriteLine(string data)
        {
            string le = "";
            // e.g. with the default CR, WriteLine("ID") sends I, D, then CR; an unlisted value
            // adds no ending.
            switch (WriteTerminator)
            {
                case IO.LineEnd.CR:
                    le = "\r";
                    break;

                case IO.LineEnd.LF:
                    le = "\n";
                    break;

                case IO.LineEnd.CRLF:
                    le = "\r\n";
                    break;
            }
            Write(data + le);
        }

        public int Write(byte[] data)
        {
            return IOStream.Write(data, 0, data.Length);
        }

        public int Write(byte[] data, int index, int count)
        {
            return IOStream.Write(data, index, count);
        }

        /// <summary>
        /// Releases nothing and leaves the stream open.
        /// </summary>
        public virtual void Dispose()
        {
        }

        #endregion
    }

    public static class IOStreamWriterExtender
    {
        /// <summary>
        /// Wraps the byte in a one-element array and writes it from offset 0.
        /// </summary>
        public static void WriteByte(this IIOStream stream, byte b)
        {
            stream.Write(new byte[1] { b }, 0, 1);
        }
    }
}
