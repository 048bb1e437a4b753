/*
 * Declares three callback delegate types; the first can update its caller's index through ref.
 */
namespace Eltalor
{
    public delegate bool KeyFoundEventHandler(string key, string par, ref int index);
    public delegate bool ConsoleKeyPressEventHandler(object sender, ConsoleKeyEventArgs args);
    public delegate object ConsoleRunDelegate(ConsoleHelper helper);
}
