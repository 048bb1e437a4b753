/*
 * Signature for handlers receiving a sender and a boolean state.
 */
namespace Eltalor.IO
{
    public delegate void PortStateChangeEvent(object sender, bool state);
}
