/*
 * Message event signature; the using brings in Notice from Eltalor.Threading.
 */
using Eltalor.Threading;

namespace Eltalor.Windows
{
    public delegate void GeneralMessageEvent(object sender, Notice msg);
}
