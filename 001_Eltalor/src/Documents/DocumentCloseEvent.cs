/*
 * Lists the four outcomes of closing a document and declares the close event handler type.
 */
namespace Eltalor.Documents
{
    public enum DocumentCloseAction
    {
        Discard,
        Save,
        SaveAs,
        Cancel
    }

    public delegate void DocumentCloseEvent(object sender, DocumentCloseEventArgs e);
}
