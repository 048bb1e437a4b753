/*
 * Contract for sending a query and returning its reply, either as text, filtered by a pattern, or
 * into a byte buffer.
 */
using Eltalor.Text;

namespace Eltalor.IO
{
    public interface IIOQuerier : IIOReader
    {
        string Query(string query);
        string Query(string queryData, string pattern);
        string Query(string queryData, Protex pattern);
        int Query(byte[] query, byte[] data, int index, int count);
    }
}
