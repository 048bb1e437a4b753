/*
 * Contract for a named table that raises DataChanged, reports Count, and takes rows and column
 * names as arrays.
 */
using System;

namespace Eltalor.Data
{
    public interface ISimpleTable
    {
        string Name { get; set; }
        event EventHandler DataChanged;

        int Count { get; }

        void SetRow(int row, object[] data);
        void AddRow(params object[] data);
        void AddColumns(params string[] names);
        void Clear();
    }
}
