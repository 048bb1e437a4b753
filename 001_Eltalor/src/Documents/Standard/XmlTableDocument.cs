/*
 * Serializes the document's string tables to and from a small XML format over FileStreams. Each
 * table becomes a table element with a columns element, holding one column element per piece of
 * the column definition, and a rows element in which each row's cells are attributes named after
 * the columns. Reading parses the whole stream with XmlDocument, clears the current tables and
 * recreates them through CreateTable, so loaded tables are also wired to TableDocument's change
 * tracking.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using Eltalor.Data;

namespace Eltalor.Documents.Standard
{
    public class XmlTableDocument : TableDocument<StringTable>
    {
        public XmlTableDocument(String path)
            : base(path)
        {
        }

        public XmlTableDocument()
            : this("")
        {
        }

        /// <summary>
        /// Flushes before closing so buffered writes reach the file.
        /// </summary>
        protected override void CloseStream(Stream stream) { stream.Flush(); stream.Close(); }

        /// <summary>
        /// FileMode.Create makes a new file or truncates an existing one.
        /// </summary>
        protected override Stream CreateStream(string path) { return new FileStream(path, FileMode.Create); }

        /// <summary>
        /// FileMode.Open requires the file to exist; this constructor opens it for reading and
        /// writing, so InternalSave can write through it.
        /// </summary>
        protected override Stream OpenStream(string path) { return new FileStream(path, FileMode.Open); }

        protected override bool WriteToStream(Stream stream)
        {
            // Truncating first keeps shorter output from leaving a tail of the old content.
            stream.SetLength(0);
            StreamToXml(stream);
            return true;
        }

        protected override bool ReadFromStream(Stream stream)
        {
            StreamFromXml(stream);
            return true;
        }

        // XML Implementation

        protected void StreamToXml(Stream file)
        {
            // The writer is flushed at the end but not disposed, since disposing it would also
            // close the stream that CloseStream is meant to close.
            StreamWriter sw = new StreamWriter(file);
            file.Seek(0, SeekOrigin.Begin);

            refCount = 0;

            sw.WriteLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
            sw.WriteLine("<tables>");

            // Top-level tables are passed id -1, so no id attribute is written for them.
            for (int i = 0; i < Tables.Length; i++)
                StreamTable(sw, Tables[i], 1, -1);

            sw.WriteLine("</tables>");
            sw.Flush();
        }

        /// <summary>
        /// indent counts levels of four spaces; level 2 puts eight spaces before each row.
        /// </summary>
        protected void StreamTable(StreamWriter sw, SimpleTable<String> table, int indent, int id)
        {
            List<SimpleTable<String>> addLater = new List<SimpleTable<string>>();

            IndentXml(sw, indent);
            sw.Write("<table");
            if (id > -1) sw.Write(" id=\"ref-" + id + "\"");
            sw.Write(" name=" + XML.StringToField(table.Name));
            sw.WriteLine(">");

            // Columns

            IndentXml(sw, indent + 1);
            sw.Write("<columns>");
            // The column definition string is split on ';' and each piece becomes one column
            // element; the reader joins them back with ';'.
            String[] cols = table.Columns.ToString().Split(new char[] { ';' });
            for (int i = 0; i < cols.Length; i++)
            {
                sw.Write("<column type=" + XML.StringToField(cols[i]) + " />");
            }
            sw.WriteLine("</columns>");

            IndentXml(sw, indent + 1);
            sw.WriteLine("<rows>");
            // Rows
            for (int r = 0; r < table.Count; r++)
            {
                IndentXml(sw, indent + 2);
                sw.Write("<row");
                for (int c = 0; c < table.Columns.Count; c++)
                {
                    SimpleTable<string>.Column col = table.Columns[c];
                    // Spaces in column names become underscores and other characters not valid
                    // in XML names are encoded, so the names are valid XML attribute names.
                    sw.Write(" " + XmlConvert.EncodeLocalName(table.Columns[c].Name.Replace(' ', '_')) + "=");
                    // Each cell goes through its column's ToOut converter, then XML.StringToField,
                    // before being written as the attribute value.
                    sw.Write(XML.StringToField(col.Convert.ToOut(table[r][c])));
                }
                sw.WriteLine(" />");
            }
            IndentXml(sw, indent + 1);
            sw.WriteLine("</rows>");

            IndentXml(sw, indent);
            sw.WriteLine("</table>");

            // Write later tables
            int curId = refCount;
            for (int i = 0; i < addLater.Count; i++)
                StreamTable(sw, addLater[i], indent, curId - addLater.Count);
        }

        private void IndentXml(StreamWriter sw, int indent) { sw.Write(new String(' ', indent * 4)); }

        private int refCount = 0;

        protected void StreamFromXml(Stream file)
        {
            // Reading starts from the beginning whatever the stream's current position.
            file.Seek(0, SeekOrigin.Begin);
            StreamReader sr = new StreamReader(file);
            String doc = sr.ReadToEnd();
            Dictionary<String, StringTable> refTable = new Dictionary<string, StringTable>();

            XmlDocument xd = new XmlDocument();
            // With no resolver, external resources referenced by the XML are not fetched.
            xd.XmlResolver = null;
            // Tables are cleared before parsing, so malformed XML leaves the document with no
            // tables.
            this.Clear();

            xd.LoadXml(doc);

            // Only a top-level element named tables is processed; other top-level nodes, such as
            // the declaration, are skipped.
            foreach (XmlNode xNode in xd.ChildNodes)
            {
                if (xNode.Name == "tables") // Tables
                    foreach (XmlNode tableNode in xNode.ChildNodes)
                    {
                        String tableName = "";
                        foreach (XmlAttribute att in tableNode.Attributes)
                        {
                            switch (att.Name)
                            {
                                case "name":
                                    tableName = att.Value;
                                    break;
                                case "id":
                                    String id = att.Value;
                                    break;
                            }
                        }

                        // A table element without a name attribute produces a table with an empty
                        // name.
                        StringTable table = CreateTable(tableName);

                        foreach (XmlNode tableChild in tableNode.ChildNodes)
                        {
                            if (tableChild.Name == "columns") // Columns
                            {
                                StringBuilder colDef = new StringBuilder();
                                foreach (XmlNode col in tableChild.ChildNodes)
                                {
                                    if (col.Name == "column")
                                    {
                                        foreach (XmlAttribute att in col.Attributes)
                                            switch (att.Name)
                                            {
                                                case "type":
                                                    // Each type gets a ';' prefix, so types A and B give
                                                    // ";A;B", and that leading separator is part of what
                                                    // Columns.Parse receives.
                                                    colDef.Append(";" + att.Value);
                                                    break;
                                                case "name":
                                                    break;
                                            }
                                    }
                                }
                                table.Columns.Parse(colDef.ToString());
                            }
                            else if (tableChild.Name == "rows") // Rows
                            {
                                foreach (XmlNode rowNode in tableChild.ChildNodes)
                                {
                                    if (rowNode.Name == "row")
                                    {
                                        // The row array is sized from the columns already parsed,
                                        // so the columns element has to come before rows.
                                        object[] rowData = new object[table.Columns.Count];
                                        int i = 0;
                                        // Attributes are matched to columns by position only;
                                        // their names are not consulted.
                                        foreach (XmlAttribute att in rowNode.Attributes)
                                        {
                                            SimpleTable<String>.Column col = table.Columns[i];
                                               rowData[i++] = col.Convert.FromOut(att.Value);
                                        }
                                        table.AddRow(rowData);
                                    }
                                }
                            }
                        }
                    }
            }
        }
    }
}
