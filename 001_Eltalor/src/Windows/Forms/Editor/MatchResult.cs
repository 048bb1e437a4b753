/*
 * Four-way match outcome used by the editor: true, false, next or finished.
 */
namespace Eltalor.Windows.Forms.Editor
{
    public enum MatchResult
    {
        True,
        False,
        Next,
        Finished
    }
}
