/*
 * Delegate that accepts any number of arguments as a params object array.
 */
namespace Eltalor.Windows
{
    public delegate void EventPumpDelegate(params object[] param);
}
