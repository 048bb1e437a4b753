/*
 * Keeps an ordered list of named tables for a Document and marks the document changed whenever a
 * table it created reports a data change.
 */
using System;
using System.Collections.Generic;
using Eltalor.Data;

namespace Eltalor.Documents.Standard
{
    public abstract class TableDocument<tableT> : Document
        where tableT : ISimpleTable, new()
    {
        List<tableT> tables = new List<tableT>();

        public TableDocument(String path)
            : base(path)
        {
        }

        public TableDocument()
            : this("")
        {
        }

        public tableT[] Tables
        {
            // Each read builds a new array copy of the list.
            get { return tables.ToArray(); }
        }

        public void Clear() { tables.Clear(); }

        public tableT CreateTable(String name)
        {
            // A reference type defaults to null, so a new instance is made; for a value type the
            // default value is used.
            tableT table = default(tableT) == null ? new tableT() : default(tableT);

            table.Name = name;
            table.DataChanged += new EventHandler(table_DataChanged);
            this.tables.Add(table);

            return table;
        }

        void table_DataChanged(object sender, EventArgs e) { SetChanged(); }
    }
}
