/*
 * Exception whose message carries the text of a PType that is not bound to a file.
 */
using System;

namespace Eltalor.Boot {
    public class NoFileReferenceException : Exception {
        public NoFileReferenceException(PType type) : base("This type does not reference a file:\r\n" + type) { }
    }
}
