/*
 * An exception with a fixed message, or that message's prefix followed by caller detail.
 */
using System;

namespace Eltalor.Documents
{
    public class DocumentNotOpenException : Exception
    {
        public DocumentNotOpenException()
            : base("Document not open.")
        { }
        public DocumentNotOpenException(string msg)
            : base("Document not open: " + msg)
        { }
    }
}
