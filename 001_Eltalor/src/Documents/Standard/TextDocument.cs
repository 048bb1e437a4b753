/*
 * A document whose content is a single string, read from and written to a file through one
 * FileStream shared by a StreamWriter and a StreamReader. While the document state is Closed, Text
 * returns an empty string and refuses writes. A write that changes the value calls SetChanged
 * first. WriteToStream truncates the file before writing from the start, so shorter text leaves no
 * old tail. StringTable, also here, is a SimpleTable<string> that only forwards its constructors.
 */
using System;
using System.IO;

namespace Eltalor.Documents.Standard
{
    public class TextDocument : Eltalor.Documents.Document
    {
        public TextDocument(string path)
            : base(path)
        {
            text = "";
        }

        public TextDocument()
         : base()
        {
            text = "";
        }

        public string Text
        {
            get
            {
                if (this.State == DocumentState.Closed)
                    return "";
                return text;
            }
            set
            {
                if (this.State == DocumentState.Closed)
                    throw new Exception("Document not opened or created.");
                if (value != this.text)
                {
                    this.SetChanged();
                    text = value;
                }
            }
        }

        #region overridables

        protected override void CloseStream(Stream stream)
        {
            // The writer is flushed before the stream so its buffered text reaches the file before
            // closing.
            writer.Flush();
            stream.Flush();
            stream.Close();
            file = null;
            writer = null;
            reader = null;
        }

        protected override Stream CreateStream(string path)
        {
            // FileMode.Create makes a new file or truncates an existing one. OpenStream's
            // FileMode.Open instead fails when the file is missing.
            file = new FileStream(path, FileMode.Create);
            writer = new StreamWriter(file);
            reader = new StreamReader(file);
            return file;
        }

        protected override Stream OpenStream(string path)
        {
            file = new FileStream(path, FileMode.Open);
            writer = new StreamWriter(file);
            reader = new StreamReader(file);
            return file;
        }

        protected override bool WriteToStream(Stream stream)
        {
            stream.Seek(0, SeekOrigin.Begin);
            stream.SetLength(0);
            writer.Write(this.Text);
            writer.Flush();

            return true;
        }

        protected override bool ReadFromStream(Stream stream)
        {
            stream.Seek(0, SeekOrigin.Begin);
            text = reader.ReadToEnd();
            return true;
        }

        public override void Dispose()
        {
            base.Dispose();
            text = "";
        }
        #endregion

        private FileStream file;
        private StreamWriter writer;
        private StreamReader reader;
        private string text;

    }

    public class StringTable : Eltalor.Data.SimpleTable<string>
    {
        public StringTable(string name)
            : base(name)
        { }

        public StringTable()
            : base()
        { }
    }
}
