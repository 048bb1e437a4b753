/*
 * Contract for a stream that opens from a parameter string and reports its state and address.
 */
namespace Eltalor.IO
{
    public interface IConnection : IIOStream
    {
        bool Open(string parameters);
        void Close();
        bool IsAlive { get; }
        bool IsOpen { get; }
        string Address { get; }
    }
}
