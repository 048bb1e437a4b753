/*
 * Signature for handlers that receive a block of bytes from a stream.
 */
namespace Eltalor.IO
{
    public delegate void DataReceiverEvent(object sender, byte[] data);
}
