/*
 * Argument kinds; every value other than None is its own single bit.
 */
namespace Eltalor
{
    public enum ArgumentType : int
    {
        None = 0,
        Optional = 0x1,
        Compulsory = 0x2,
        OptionalMany = 0x4,
        CompulsoryMany = 0x8,
    }
}
