/*
 * Holds a typed in-memory table. Columns carry a name, a Type and a converter to outputT, and rows
 * are object arrays checked so each value's runtime type equals its column's Type. Rows reach the
 * table through RowCollection, and each row insert, change, removal or clear raises DataChanged on
 * the owning table. Adding or clearing columns clears all rows, since existing row arrays are
 * sized to the old column count. ColumnCollection.ToString and Parse write and read the column
 * layout as text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Eltalor.Data
{
    public class SimpleTable<outputT> : ISimpleTable
    {
        private RowCollection rows;

        /// <summary>
        /// Raised with EventArgs.Empty for each row change; it carries no detail of what changed.
        /// </summary>
        public event EventHandler DataChanged;

        #region Constructors
        public SimpleTable(string name)
        {
            Name = name;
            Columns = new ColumnCollection(this);
            rows = new RowCollection(this);
        }

        public SimpleTable()
            : this("")
        {
        }
        #endregion

        public Row this[int row]
        {
            get { return rows[row]; }
        }

        public String Name
        {
            get;
            set;
        }

        public Int32 Count
        {
            get { return rows.Count; }
        }

        public ColumnCollection Columns
        {
            get;
            set;
        }

        public void SetRow(Int32 row, Object[] data)
        {
            rows[row].SetRow(data);
        }

        public void AddRow(params Object[] data)
        {
            // Validates through the Row constructor, after which RowCollection.Add raises
            // DataChanged.
            rows.Add(new Row(this, data));
        }

        public void AddColumns(params String[] names)
        {
            // Each name becomes a string column, and each Add clears all rows; Column(name) throws
            // unless outputT is string.
            for (var i = 0; i < names.Length; ++i)
                Columns.Add(new Column(names[i]));
        }

        public void Clear()
        {
            // The row collection has already raised DataChanged, so this call raises it a second
            // time.
            rows.Clear();

            OnDataChanged();
        }

        private void OnDataChanged()
        {
            if (DataChanged != null)
                DataChanged(this, EventArgs.Empty);
        }

        protected void Validate(Int32 column, Object data)
        {
            Type t;

            // For a column typed as Enum, the value's base type is compared, so any enum value
            // fits; a DayOfWeek value, for example, has the base type Enum.
            if (Columns[column].Type.Equals(typeof(Enum)))
                t = data.GetType().BaseType;
            else
                t = data.GetType();

            // Types must be equal, not just assignable: an int column rejects a long 5, and a
            // column typed as a base class rejects a subclass instance. A null value throws
            // NullReferenceException at GetType.
            if (!t.Equals(Columns[column].Type))
                throw new Exception("Type of data for column " + Columns[column].Name + " does not match column type: " + Columns[column].Type.Name);
        }

        protected void Validate(Object[] data)
        {
            // Length must equal the column count exactly, and this runs before any value is
            // copied.
            if (data.Length != Columns.Count)
                throw new Exception("Row length does not match column count.");

            for (int i = 0; i < data.Length; ++i)
                Validate(i, data[i]);
        }


        #region Row Collection
        public class RowCollection
        {
            private List<Row> rows;
            private SimpleTable<outputT> owner;

            public RowCollection(SimpleTable<outputT> owner)
            {
                this.owner = owner;
                rows = new List<Row>();
            }

            public Row this[int index]
            {
                get { return rows[index]; }
            }

            public void Add(SimpleTable<outputT>.Row row)
            {
                rows.Add(row);
                this.owner.OnDataChanged();
            }

            public void Add(params Object[] data)
            {
                rows.Add(new Row(owner, data));
                this.owner.OnDataChanged();
            }

            /// <summary>
            /// Skips validation and keeps the caller's array itself, so later edits to that array
            /// show in the row, and its length need not match the columns.
            /// </summary>
            public void AddUnsafe(params Object[] data)
            {
                rows.Add(new Row(owner, data, true));
                owner.OnDataChanged();
            }

            public bool Remove(Row row)
            {
                var result = rows.Remove(row);

                // DataChanged is raised only when the row was found.
                if (result)
                    this.owner.OnDataChanged();

                return result;
            }

            public void RemoveAt(Int32 index)
            {
                rows.RemoveAt(index);
                this.owner.OnDataChanged();
            }

            public void Clear()
            {
                rows.Clear();
                this.owner.OnDataChanged();
            }

            public int Count
            {
                get { return rows.Count; }
            }
        }
        #endregion

        #region Row
        /// <summary>
        /// Holds one object per column as the columns stood when the row was made; a Row kept after
        /// a column change still has the old length.
        /// </summary>
        public class Row
        {
            private SimpleTable<outputT> owner;
            private object[] rowData;

            public Row(SimpleTable<outputT> owner)
            {
                this.owner = owner;
                // Starts with every value null and runs no validation.
                this.rowData = new Object[owner.Columns.Count];
            }

            public Row(SimpleTable<outputT> owner, object[] data)
                : this(owner, data, false)
            {
            }

            public Row(SimpleTable<outputT> owner, object[] data, bool unsafeset)
            {
                this.owner = owner;

                if (unsafeset)
                    this.rowData = data;
                else
                {
                    this.rowData = new Object[owner.Columns.Count];
                    InternalSetRow(data);
                }
            }

            private void InternalSetRow(object[] data)
            {
                // The whole array is validated before anything is copied, so a rejected row keeps
                // its old values.
                owner.Validate(data);

                for (int i = 0; i < data.Length; ++i)
                    this.rowData[i] = data[i];
            }

            public void SetRow(object[] data)
            {
                this.InternalSetRow(data);
                this.owner.OnDataChanged();
            }

            public void SetRowUnsafe(object[] data)
            {
                // Replaces the stored array by reference without validation, as AddUnsafe does.
                this.rowData = data;
                this.owner.OnDataChanged();
            }

            public object this[int column]
            {
                get { return this.rowData[column]; }
                set
                {
                    // Validates, then stores, then raises; a rejected value leaves the cell
                    // unchanged and raises nothing.
                    owner.Validate(column, value);
                    this.rowData[column] = value;
                    this.owner.OnDataChanged();
                }
            }

            public object this[string column]
            {
                // The name is looked up in ColumnCollection's SortedList, and an unknown name
                // throws KeyNotFoundException. The setter goes through the int indexer, so it also
                // validates and raises DataChanged.
                get { return this.rowData[this.owner.Columns[column]]; }
                set
                {
                    this[this.owner.Columns[column]] = value;
                }
            }
        }
        #endregion

        #region Column Collection
        public class ColumnCollection
        {
            private SimpleTable<outputT> owner;
            private List<Column> columns = new List<Column>();
            /// <summary>
            /// Maps a column name to its position; a duplicate name makes Add throw
            /// ArgumentException before the column is appended to the list.
            /// </summary>
            private SortedList<String, Int32> sorted = new SortedList<String, Int32>();

            public ColumnCollection(SimpleTable<outputT> owner)
            {
                this.owner = owner;
            }            
            
            public Column this[int index]
            {
                get { return columns[index]; }
            }

            public Int32 this[string name]
            {
                get { return sorted[name]; }
            }

            public void Add(Column column)
            {
                // The stored position is columns.Count before the append, which is exactly the new
                // column's index.
                this.sorted.Add(column.Name, this.columns.Count);
                this.columns.Add(column);
                // Existing rows are sized for the old column count, so all of them are dropped and
                // DataChanged is raised.
                this.owner.Clear();
            }

            public void Add(string name, Type type)
            {
                this.Add(new Column(name, type));
            }

            public void Clear()
            {
                this.columns.Clear();
                this.sorted.Clear();

                this.owner.Clear();
            }

            public Int32 Count
            {
                get { return this.columns.Count; }
            }

            public override string ToString()
            {
                if (this.Count == 0)
                    return "";

                Type type = columns[0].Type;

                // Each column is written as its assembly-qualified type name, then '@', then its
                // name, with columns joined by ';'; the full type name lets Parse find the type
                // again. No columns gives "".
                StringBuilder sb = new StringBuilder(type.AssemblyQualifiedName + "@" + this.columns[0].Name);

                for (var i = 1; i < columns.Count; ++i)
                {
                    type = columns[i].Type;
                    sb.Append(";" + type.AssemblyQualifiedName + "@" + this.columns[i].Name);
                }

                return sb.ToString();
            }

            /// <summary>
            /// Names or type names that contain ';' or '@' break this format. An entry without '@'
            /// makes parts[1] throw.
            /// </summary>
            public void Parse(string str)
            {
                var definitions = str.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

                // Clears directly rather than through Clear, but each Add below still clears the
                // rows.
                columns.Clear();
                sorted.Clear();

                for (int i = 0; i < definitions.Length; ++i)
                {
                    var parts = definitions[i].Split(new char[] { '@' }, StringSplitOptions.RemoveEmptyEntries);

                    // Column(name) first sets string as the type, then SetType replaces it.
                    // Type.GetType returns null for a name it cannot resolve, and the converter
                    // lookup with a null key then throws ArgumentNullException.
                    Column c = new Column(parts[1]);
                    c.SetType(Type.GetType(parts[0]));

                    this.Add(c);
                }
            }

        }
        #endregion

        #region Column
        public class Column
        {
            Type type;
            IConverterPairOut<outputT> converter;

            public Column(string name)
                : this(name, typeof(string))
            {
            }

            public Column(string name, Type type)
            {
                this.Name = name;
                this.SetType(type);
            }

            public Column(string name, Type type, IConverterPairOut<outputT> converter)
            {
                this.Name = name;
                this.SetType(type, converter);
            }

            public Type Type
            {
                get
                {
                    return type;
                }
            }

            public void SetType(Type type)
            {
                this.type = type;

                // Only a table whose outputT is string can take a converter from the registry;
                // other outputT types need the overload that takes a converter.
                if (typeof(outputT) != typeof(string))
                    throw new Exception("Table must have 'outputT' as 'string' to default the converter.");

                // A type without a registered converter throws KeyNotFoundException from
                // StringSerializer.
                this.converter = (IConverterPairOut<outputT>)StringSerializer.GetConverter(type);
            }

            public void SetType(Type type, IConverterPairOut<outputT> converter)
            {
                this.type = type;
                // Accepts any converter, including null, without checking it against type.
                this.converter = converter;
            }

            public String Name { get; private set; }
            public IConverterPairOut<outputT> Convert
            {
                get { return this.converter; }
            }
        }
        #endregion
    }
}
