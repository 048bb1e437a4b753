/*
 * Handler signature that passes a DocumentState value directly instead of an EventArgs object.
 */
namespace Eltalor.Documents
{
    public delegate void StateChangeEvent(object sender, DocumentState state);
}
