/*
 * Contract for writing strings, terminated lines or byte ranges to an IIOStream, with a settable
 * line ending.
 */
using Eltalor.Text;

namespace Eltalor.IO
{
    public interface IIOWriter
    {
        IIOStream IOStream { get; }
        LineEnd WriteTerminator { get; set; }
        void Write(string data);
        void WriteLine(string data);
        int Write(byte[] data);
        int Write(byte[] data, int index, int count);
    }
}
