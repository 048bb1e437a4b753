/*
 * Contract for an object that reports whether it is bound.
 */
namespace Eltalor.IO.IOEntities
{
    public interface IIOEntity
    {
        bool IsBound { get; }
    }
}
