/*
 * Combines reading, writing and seeking with a settable position.
 */
namespace Eltalor.IO
{
    public interface IStream : ISink, ISource
    {
        long Position { get; set; }
    }
}
