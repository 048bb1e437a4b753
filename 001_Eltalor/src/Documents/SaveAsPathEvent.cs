/*
 * Handler signature that takes a sender and SaveAsPathEventArgs for save-as path events.
 */
namespace Eltalor.Documents
{
    public delegate void SaveAsPathEvent(object sender, SaveAsPathEventArgs e);
}
