/*
 * Line endings: IOStreamWriter sends CR as \r, LF as \n, CRLF as both.
 */
namespace Eltalor.IO
{
    public enum LineEnd
    {
        CR,
        LF,
        CRLF
    }
}
