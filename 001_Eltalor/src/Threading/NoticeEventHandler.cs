/*
 * Handler signature that hands a Notice to subscribers along with its sender.
 */
namespace Eltalor.Threading
{
    public delegate void NoticeEventHandler(object sender, Notice notice);
}
