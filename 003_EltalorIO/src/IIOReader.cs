/*
 * Contract for reading text or bytes from an IIOStream, with a settable terminator that ends a
 * line.
 */
using Eltalor.Text;

namespace Eltalor.IO
{
    public interface IIOReader
    {
        IIOStream IOStream { get; }
        LineEnd ReadTerminator { get; set; }
        string Read(int count);
        string ReadToEnd();
        string ReadLine();
        int Read(byte[] buffer, int index, int count);
    }
}
