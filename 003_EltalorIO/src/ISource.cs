/*
 * Contract for a readable, seekable byte source of known length.
 */
namespace Eltalor.IO
{
    public interface ISource
    {
        long Length { get; }
        int Read(byte[] data, int start, int length);
        int ReadByte();
        long Seek(int offset, System.IO.SeekOrigin origin);
    }
}
