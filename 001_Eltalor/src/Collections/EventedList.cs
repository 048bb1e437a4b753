namespace Eltalor.Collections
{
    public delegate void EventedListEvent<dataT>(EventedList<dataT> list);
    /// <summary>
    /// EventedList event when a item is inserted.
    /// </summary>
    public delegate void EventedListInsertEvent<dataT>(EventedList<dataT> list, int index, dataT item);
    /// <summary>
    /// EventedList event when a item is removed.
    /// </summary>
    public delegate void EventedListRemoveEvent<dataT>(EventedList<dataT> list, dataT item);
}
