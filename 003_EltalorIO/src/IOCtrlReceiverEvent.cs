/*
 * Signature for handlers receiving a control message number and its data.
 */
namespace Eltalor.IO
{
    public delegate void IOCtrlReceiverEvent(object sender, int message, object data);
}
