/*
 * A serializable enum giving a document's lifecycle state: closed, new or open.
 */
using System;

namespace Eltalor.Documents
{
    [Serializable()]
    public enum DocumentState
    {
        Closed,
        New,
        Open
    }
}
