using System;
using System.IO;
using System.Runtime.Serialization;
using System.Reflection;
using System.Xml;
using Eltalor.Data;

namespace Eltalor
{
    /// <summary>
    /// A formatter that writes out XML as simple name / value pairs.  This implementation
    /// is designed for excel.
    /// This implementation has been just a last minute target, and does not have any accepted specification.
    /// </summary>
    public class SimpleXmlFormatter : Formatter
    {
        private Stream stream;
        private StreamWriter sw;

        public SimpleXmlFormatter()
        {
            this.Binder = null;
            this.Context = new StreamingContext();
        }

        public override SerializationBinder Binder
        {
            get;
            set;
        }

        public override StreamingContext Context
        {
            get;
            set;
        }

        /// <summary>
        /// Not supported.
        /// </summary>
        public override ISurrogateSelector SurrogateSelector
        {
            get
            {
                throw new NotSupportedException();
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        public override object Deserialize(Stream serializationStream)
        {
            this.stream = serializationStream;

            return null;
        }

        public override void Serialize(Stream serializationStream, object graph)
        {
            this.stream = serializationStream;
            sw = new StreamWriter(this.stream);

            SerialiseNode(0, graph, graph.GetType());
            sw.Flush();
        }

        /// <summary>
        /// Writes value types as a single self-closing element and reference types as an element
        /// holding their public fields and writable properties, recursing into each. A null member
        /// is written as an empty value of its declared type.
        /// </summary>
        private void SerialiseNode(int level, object node, Type tp)
        {
            if (node != null)
                tp = node.GetType();

            // We don't handle arrays, ignore value types; a string is written as a value too.
            if (tp.IsValueType || node is string || node == null)
            {
                WriteIndent(level);
                // Attribute values are quoted and escaped by XML.StringToField; type names such as
                // List`1 are encoded into valid element names.
                sw.WriteLine("<" + XmlConvert.EncodeLocalName(tp.Name) + " Value=" + XML.StringToField(Convert.ToString(node)) + " Type=" + XML.StringToField(tp.ToString()) + "/>");
                return;
            }

            // Only instance members: static ones such as String.Empty would recurse for ever.
            PropertyInfo[] properties = tp.GetProperties(BindingFlags.Public | BindingFlags.Instance);
            FieldInfo[] fields = tp.GetFields(BindingFlags.Public | BindingFlags.Instance);

            WriteIndent(level);
            sw.WriteLine("<" + XmlConvert.EncodeLocalName(tp.Name) + " Type=" + XML.StringToField(tp.ToString()) + ">");


            for (int i = 0; i < fields.Length; i++)
            {
                if (fields[i].IsPublic)
                {
                    SerialiseNode(level + 1, fields[i].GetValue(node), fields[i].FieldType);
                }
            }

            for (int i = 0; i < properties.Length; i++)
            {
                // Only properties with a setter are written; read-only ones and indexers are
                // skipped. Properties reached this way are recursed into with no guard against
                // cycles.
                if (properties[i].CanWrite && properties[i].GetIndexParameters().Length == 0)
                {
                    SerialiseNode(level + 1, properties[i].GetValue(node, null), properties[i].PropertyType);
                }
            }

            WriteIndent(level);
            sw.WriteLine("</" + XmlConvert.EncodeLocalName(tp.Name) + ">");
        }

        private void WriteIndent(int level)
        {
            // Four spaces per nesting level, so level 2 indents by 8.
            sw.Write(new String(' ', level * 4));
        }

        /// <summary>
        /// The Formatter write hooks are never used; SerialiseNode writes everything itself.
        /// </summary>
        protected override void WriteArray(object obj, string name, Type memberType)
        {
            throw new NotSupportedException();
        }

        protected override void WriteBoolean(bool val, string name)
        {
            throw new NotSupportedException();
        }

        protected override void WriteByte(byte val, string name)
        {
            throw new NotSupportedException();
        }

        protected override void WriteChar(char val, string name)
        {
            throw new NotSupportedException();
        }

        protected override void WriteDateTime(DateTime val, string name)
        {
            throw new NotSupportedException();
        }

        protected override void WriteDecimal(decimal val, string name)
        {
            throw new NotSupportedException();
        }

        protected override void WriteDouble(double val, string name)
        {
            throw new NotSupportedException();
        }

        protected override void WriteInt16(short val, string name)
        {
            throw new NotSupportedException();
        }

        protected override void WriteInt32(int val, string name)
        {
            throw new NotSupportedException();
        }

        protected override void WriteInt64(long val, string name)
        {
            throw new NotSupportedException();
        }

        protected override void WriteObjectRef(object obj, string name, Type memberType)
        {
            throw new NotSupportedException();
        }

        protected override void WriteSByte(sbyte val, string name)
        {
            throw new NotSupportedException();
        }

        protected override void WriteSingle(float val, string name)
        {
            throw new NotSupportedException();
        }

        protected override void WriteTimeSpan(TimeSpan val, string name)
        {
            throw new NotSupportedException();
        }

        protected override void WriteUInt16(ushort val, string name)
        {
            throw new NotSupportedException();
        }

        protected override void WriteUInt32(uint val, string name)
        {
            throw new NotSupportedException();
        }

        protected override void WriteUInt64(ulong val, string name)
        {
            throw new NotSupportedException();
        }

        protected override void WriteValueType(object obj, string name, Type memberType)
        {
            throw new NotSupportedException();
        }
    }
}
