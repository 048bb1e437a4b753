/*
 * Signature for handlers that receive a Notice from a sender.
 */
namespace Eltalor.IO
{
    public delegate void MessageEvent(object sender, Notice msg);
}
