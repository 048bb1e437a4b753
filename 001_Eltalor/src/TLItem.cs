/*
 * Two item kinds, Separator and Blank, carrying no further data.
 */
using System.Timers;

namespace Eltalor
{
    public enum TLItem
    {
        Separator,
        Blank,
    }
}
