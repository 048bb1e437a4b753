/*
 * Contract for a writable, seekable byte destination.
 */
namespace Eltalor.IO
{
    public interface ISink
    {
        void Write(byte[] data, int start, int length);
        void WriteByte(byte data);
        long Seek(int offset, System.IO.SeekOrigin origin);
    }
}
