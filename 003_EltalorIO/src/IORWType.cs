/*
 * Marks whether something reads, writes or does both.
 */
namespace Eltalor.IO
{
    public enum IORWType
    {
        Reader,
        Writer,
        Both
    }
}
