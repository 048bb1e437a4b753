/*
 * Callback that takes a sender and a Port and returns a bool.
 */
namespace Eltalor.IO.Forms
{
    public delegate bool PortSelectorOpenEvent(object sender, Port port);
}
