/*
 * Keeps a flat table of named values and moves them between that table and objects' public
 * properties and fields by reflection. Each name is built from a caller label, the object's type
 * name and a member name. Save and Load visit the same members: all public ones when the type
 * carries PersistableAttribute, otherwise only marked ones. Fill replaces the table with a file's
 * contents and Persist writes the whole table, as SOAP, binary or XML chosen by Format. Fill
 * checks the types it reads with IsStoredType, through a binder and surrogate selector or the XML
 * type list. A global instance writes itself out when finalized.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using System.Windows.Forms;
using System.Runtime.Serialization.Formatters.Soap;
using System.Runtime.Serialization.Formatters.Binary;


namespace Eltalor
{
    public sealed class Settings
    {
        /// <summary>
        /// Create a Settings object.
        /// </summary>
        public Settings()
            : this(false)
        { }

        /// <summary>
        /// Create a Settings object.
        /// </summary>
        internal Settings(bool global)
        {
            // The path is relative, so it resolves against the process's current directory; SOAP
            // is the default format.
            SettingsPath = "settings.xml";
            this.Format = SettingsFormat.SOAP;
            // Only the internal constructor can pass true; instances made with the public one are
            // never written on finalization.
            this.mGlobal = global;
        }

        /// <summary>
        /// Destructor.
        /// </summary>
        ~Settings()
        {
            // A failure to write is dropped: an exception on the finalizer thread ends the process.
            if (this.mGlobal)
            {
                try
                {
                    Persist();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Path to settings file.
        /// </summary>
        public string SettingsPath { get; set; }

        /// <summary>
        /// Settings file format.
        /// </summary>
        public SettingsFormat Format { get; set; }

        /// <summary>
        /// Save a persistable class instance.
        /// </summary>
        /// <param name="name">Name to save under.</param>
        /// <param name="obj">Object to save.</param>
        public void Save(string name, object obj)
        {
            AnalyseSaveObject(name, obj);
        }

        /// <summary>
        /// The unit written to and read from files. Its public parameterless constructor and
        /// setters let XmlSerializer and the formatters rebuild it; Value stays null until
        /// AddToTables assigns it.
        /// </summary>
        [Serializable]
        public class NameValPair
        {
            public string Name { get; set; }
            public object Value { get; set; }

            public NameValPair()
            {
                this.Name = "";
                this.Value = null;
            }
            public NameValPair(string name)
            {
                this.Name = name;
            }
        }

        private void AnalyseSaveObject(string name, object obj)
        {
            Type type = obj.GetType();
            // Inherit is false, so an attribute on a base class does not mark a derived type.
            object[] tAttribs = type.GetCustomAttributes(typeof(PersistableAttribute), false);
            bool persistType = tAttribs.Length > 0;

            // GetProperties and GetFields return public members only, static ones included, so
            // private state is never saved.
            System.Reflection.PropertyInfo[] props = obj.GetType().GetProperties();
            for (int i = 0; i < props.Length; ++i)
            {
                // The runtime type name is part of each key, so entries saved from one type are
                // not found when loading into an object of another type.
                string fname = GetName(name, obj, props[i].Name);
                object[] attribs = props[i].GetCustomAttributes(typeof(PersistableAttribute), false);

                // A one-element array makes the loop below run once for every member of a
                // persistable type. For other types it runs once only for marked members, since
                // the attribute cannot be applied twice to one member.
                if (persistType && attribs.Length == 0)
                    attribs = new object[1];

                for (int j = 0; j < attribs.Length; ++j)
                    AddToTables(fname, props[i].GetValue(obj, new object[0]));
            }

            System.Reflection.FieldInfo[] fields = obj.GetType().GetFields();
            for (int i = 0; i < fields.Length; ++i)
            {
                string fname = GetName(name, obj, fields[i].Name);
                object[] attribs = fields[i].GetCustomAttributes(typeof(PersistableAttribute), false);

                if (persistType && attribs.Length == 0)
                    attribs = new object[1];

                for (int j = 0; j < attribs.Length; ++j)
                    AddToTables(fname, fields[i].GetValue(obj));
            }
        }

        private void AddToTables(string fname, object val)
        {
            // The list keeps first-insertion order for writing, and the dictionary points at the
            // same NameValPair objects, so setting Value here updates both. Saving a name again
            // overwrites its value in place.
            if (!mHashTable.ContainsKey(fname))
            {
                mSettings.Add(new NameValPair(fname));
                mHashTable.Add(fname, mSettings[mSettings.Count - 1]);
            }
            mHashTable[fname].Value = val;
        }

        /// <summary>
        /// Uses Save's member selection and names; members with no stored entry keep their values.
        /// A property that cannot take its stored value throws, while field assignment errors are
        /// swallowed and leave the field unchanged.
        /// </summary>
        public void Load(string name, object obj)
        {
            Type type = obj.GetType();
            object[] atribs = type.GetCustomAttributes(typeof(PersistableAttribute), false);
            bool persistType = atribs.Length > 0;

            System.Reflection.PropertyInfo[] props = obj.GetType().GetProperties();
            for (int i = 0; i < props.Length; ++i)
            {
                string fname = GetName(name, obj, props[i].Name);
                object[] attribs = props[i].GetCustomAttributes(typeof(PersistableAttribute), false);

                if (persistType && attribs.Length == 0)
                    attribs = new object[1];

                for (int j = 0; j < attribs.Length; ++j)
                    if (mHashTable.ContainsKey(fname))
                        props[i].SetValue(obj, mHashTable[fname].Value, new object[0]);
            }

            System.Reflection.FieldInfo[] fields = obj.GetType().GetFields();
            for (int i = 0; i < fields.Length; ++i)
            {
                string fname = GetName(name, obj, fields[i].Name);
                object[] attribs = fields[i].GetCustomAttributes(typeof(PersistableAttribute), false);

                if (persistType && attribs.Length == 0)
                    attribs = new object[1];

                for (int j = 0; j < attribs.Length; ++j)
                    if (mHashTable.ContainsKey(fname))
                    {
                        try
                        {
                            fields[i].SetValue(obj, mHashTable[fname].Value);
                        }
                        catch (Exception){ }
                    }
            }
        }

        /// <summary>
        /// Read settings into memory.
        /// </summary>
        public void Fill()
        {
            Fill(SettingsPath);
        }

        /// <summary>
        /// Read settings from a specified file into memory.
        /// </summary>
        /// <param name="filename">Path to settings file.</param>
        public void Fill(string filename)
        {
            // Both tables are emptied before opening, so any failure below leaves them empty
            // instead of holding old values.
            mHashTable.Clear();
            mSettings.Clear();

            System.IO.FileStream fileStream = null;
            try
            {
                // OpenOrCreate makes an empty file when none exists; reading it then fails and the
                // tables stay empty.
                fileStream = new System.IO.FileStream(filename, System.IO.FileMode.OpenOrCreate);
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message);
            }

            if (fileStream != null)
            {
                IFormatter formatter = CreateFormatter();

                try
                {
                    NameValPair[] nvPairs;
                    if (this.Format == SettingsFormat.Xml)
                    {
                        // The value types listed by Persist build the same serializer.
                        System.Xml.XmlReader reader = System.Xml.XmlReader.Create(fileStream);
                        reader.MoveToContent();
                        // Each '|'-separated name must resolve, since throwOnError is true, and
                        // must pass StoredType; otherwise the exception empties the tables. An
                        // empty attribute adds no extra types.
                        Type[] types = reader.GetAttribute("Types").Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries).Select(t => StoredType(Type.GetType(t, true))).ToArray();
                        reader.ReadStartElement("Settings");
                        nvPairs = (NameValPair[])new XmlSerializer(typeof(NameValPair[]), types).Deserialize(reader);
                    }
                    else
                    {
                        // The selector checks the types the formatter resolves by itself; the
                        // binder set in CreateFormatter checks those it binds by name.
                        formatter.SurrogateSelector = new StoredTypeSelector();
                        nvPairs = (NameValPair[])formatter.Deserialize(fileStream);
                    }

                    if (nvPairs != null)
                        for (int i = 0; i < nvPairs.Length; ++i)
                            AddToTables(nvPairs[i].Name, nvPairs[i].Value);
                }
                catch (Exception)
                {
                    // Any read error, including a rejected type, discards whatever was added, so
                    // the table is loaded entirely or not at all.
                    mSettings.Clear();
                    mHashTable.Clear();
                }

                fileStream.Close();
            }
        }

        /// <summary>
        /// Write current settings to file specified in settings path.
        /// </summary>
        public void Persist()
        {
            Persist(SettingsPath);
        }

        /// <summary>
        /// Persist settings to a specified file.
        /// </summary>
        /// <param name="filename">Path to settings file</param>
        public void Persist(string filename)
        {
            // FileMode.Create truncates an existing file before anything is written; serializer
            // exceptions reach the caller after the finally closes the stream.
            System.IO.FileStream fileStream = new System.IO.FileStream(filename, System.IO.FileMode.Create);
            if (fileStream != null)
            {
                try
                {
                    if (this.Format == SettingsFormat.Xml)
                    {
                        // The serializer must know every value type; they are listed on the root
                        // element so that Fill can build the same one.
                        Type[] types = mSettings.Where(p => p.Value != null).Select(p => p.Value.GetType()).Distinct().ToArray();
                        System.Xml.XmlWriter writer = System.Xml.XmlWriter.Create(fileStream);
                        writer.WriteStartElement("Settings");
                        // With values 5, "x" and 7 the attribute holds two names, one for Int32
                        // and one for String; null values add none.
                        writer.WriteAttributeString("Types", String.Join("|", types.Select(t => t.AssemblyQualifiedName)));
                        XmlSerializer serializer = new XmlSerializer(typeof(NameValPair[]), types);
                        serializer.Serialize(writer, mSettings.ToArray());
                        writer.WriteEndElement();
                        writer.Close();
                    }
                    else
                    {
                        IFormatter formatter = CreateFormatter();
                        formatter.Serialize(fileStream, mSettings.ToArray());
                    }

                    fileStream.Flush();
                }
                finally
                {
                    fileStream.Close();
                }
            }
        }

        /// <summary>
        /// Both formatters get a StoredTypeBinder; SOAP also uses XSD type names, the Low filter
        /// level and simple assembly names. Xml has no case here and gets null, which Fill creates
        /// but does not use in its XML branch.
        /// </summary>
        private IFormatter CreateFormatter()
        {
            switch (Format)
            {
                case SettingsFormat.SOAP:
                    return new SoapFormatter()
                    {
                        TypeFormat = System.Runtime.Serialization.Formatters.FormatterTypeStyle.XsdString,
                        FilterLevel = System.Runtime.Serialization.Formatters.TypeFilterLevel.Low,
                        AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple,
                        Binder = new StoredTypeBinder()
                    };
                case SettingsFormat.Binary:
                    return new BinaryFormatter() { Binder = new StoredTypeBinder() };
                case SettingsFormat.Ini:
                    throw new NotImplementedException();
            }
            return null;
        }

        /// <summary>
        /// Binds only the types that settings store, so a settings file cannot make the formatter
        /// create objects of any other type.
        /// </summary>
        private sealed class StoredTypeBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // Type and assembly names are joined into an assembly-qualified name; one that
                // cannot be resolved throws instead of yielding null.
                return StoredType(Type.GetType(typeName + ", " + assemblyName, true));
            }
        }

        /// <summary>
        /// Sees every type Fill's formatter reads, also those it resolves without the binder (as
        /// Mono's SoapFormatter does for mscorlib types).
        /// </summary>
        private sealed class StoredTypeSelector : SurrogateSelector
        {
            public override ISerializationSurrogate GetSurrogate(Type type, StreamingContext context, out ISurrogateSelector selector)
            {
                // No surrogates are registered, so the base returns null and the formatter
                // proceeds normally. The only effect is StoredType's check, which throws for a
                // rejected type.
                return base.GetSurrogate(StoredType(type), context, out selector);
            }
        }

        private static Type StoredType(Type type)
        {
            if (!IsStoredType(type, new HashSet<Type>()))
                throw new SerializationException("Settings do not store values of type " + type + ".");
            return type;
        }

        /// <summary>
        /// Settings store primitives, strings, enums, arrays of these and serializable classes or
        /// structs whose fields are all of these kinds.
        /// </summary>
        private static bool IsStoredType(Type type, HashSet<Type> seen)
        {
            // Arrays are judged by their element type, so int[][] reduces to int.
            if (type.IsArray)
                return IsStoredType(type.GetElementType(), seen);
            // seen.Add returns false for a type already under check, which ends recursion on
            // self-referencing types while the first visit decides. NameValPair passes although
            // its Value is typed object, because the types of stored values are checked as they
            // are read.
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(NameValPair) || !seen.Add(type))
                return true;
            // A field typed object could hold anything, so object fails. So do types without
            // [Serializable] and types implementing ISerializable, which rebuild themselves from
            // serialized data.
            if (type == typeof(object) || !type.IsSerializable || typeof(ISerializable).IsAssignableFrom(type))
                return false;
            // Walks the type and each base type with DeclaredOnly, so every instance field,
            // private ones included, is checked once. Example: a [Serializable] struct with two
            // int fields passes; adding an object field makes it fail.
            for (Type t = type; t != null; t = t.BaseType)
                foreach (System.Reflection.FieldInfo field in t.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly))
                    if (!IsStoredType(field.FieldType, seen))
                        return false;
            return true;
        }

        private string GetName(string name, object obj, string pname)
        {
            // Example: name "main", an object of type Window and member "Width" give
            // "main.Window.Width"; an empty member name gives "main.Window".
            return name + "."+obj.GetType().Name + (pname != "" ? "." + pname : "");
        }

        List<NameValPair> mSettings = new List<NameValPair>();
        Dictionary<string, NameValPair> mHashTable = new Dictionary<string, NameValPair>();
        bool mGlobal;
    }
}
