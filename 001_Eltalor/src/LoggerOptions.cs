/*
 * Combinable bit flags passed with each formatted notice write.
 */
using System;

namespace Eltalor
{
    [Flags]
    public enum LoggerOptions
    {
        None = 0x0,
        RemoveCRLF = 0x1,
        Reduce = 0x2,
        CRLFInfront = 0x4,
    }
}
