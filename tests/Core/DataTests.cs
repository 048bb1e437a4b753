/*
 * Tests the data and document layer: typed string tables, XML table and channel-pack documents
 * saved to disk and reopened, the document manager's open, save and close cycle, and XML
 * serialisation of objects and settings. Each test instance makes its own temporary folder in the
 * constructor, and Dispose deletes it recursively, so files written by a test do not outlive it.
 * SaveAs gives the file path through the SaveAsPath event, so documents are saved without a
 * dialog. Several inputs contain ampersands, angle brackets and quotes, so the round trips also
 * check escaping.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Eltalor;
using Eltalor.Data;
using Eltalor.Data.B2050;
using Eltalor.Documents;
using Eltalor.Documents.Specialized;
using Eltalor.Documents.Standard;
using Xunit;

namespace Tests.Core
{
    public enum Shade { Light, Dark }

    /// <summary>
    /// Plain serializable class, used as a nested value inside Palette and passed directly to
    /// SimpleXmlFormatter.
    /// </summary>
    [Serializable]
    public class Swatch
    {
        public string Name;
        public Shade Shade;
    }

    /// <summary>
    /// Saved and loaded through Settings. The field initialisers are the values the round-trip test
    /// expects to read back: an enum, an array of classes, a single class and an int.
    /// </summary>
    [Persistable]
    public class Palette
    {
        public Shade Main = Shade.Dark;
        public Swatch[] Swatches = { new Swatch { Name = "a & b", Shade = Shade.Dark } };
        public Swatch Spare = new Swatch { Name = "spare" };
        public int Count = 5;
    }

    /// <summary>A text document that cannot read an empty file.</summary>
    public class NonEmptyTextDocument : TextDocument
    {
        public NonEmptyTextDocument(string path) : base(path) { }

        /// <summary>
        /// Reports failure after the base read when the stream is empty, which is what the
        /// failed-open test depends on.
        /// </summary>
        protected override bool ReadFromStream(Stream stream) { return base.ReadFromStream(stream) && stream.Length > 0; }
    }

    public class DataTests : IDisposable
    {
        /// <summary>
        /// A unique folder name for each test instance, because xUnit creates a new instance for
        /// every test.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "core-" + Guid.NewGuid());

        public DataTests() { Directory.CreateDirectory(dir); }

        public void Dispose() { Directory.Delete(dir, true); }

        /// <summary>
        /// Answers the SaveAsPath event with the given path. The handler stays attached for the
        /// life of the document.
        /// </summary>
        static void SaveAs(Document doc, string path)
        {
            doc.SaveAsPath += (s, e) => e.Path = path;
            Assert.True(doc.SaveAs());
        }

        [Fact]
        public void SimpleTableChecksTypesAndConvertsText()
        {
            // Columns are typed: the int column rejects the string "7" with an exception. Convert
            // turns the stored bool into "True", and the int converter parses "12" into 12.
            StringTable t = new StringTable("t");
            t.Columns.Add("Id", typeof(int));
            t.Columns.Add("On", typeof(bool));
            t.AddRow(7, true);
            Assert.Throws<Exception>(() => t.AddRow("7", true));
            Assert.Equal("True", t.Columns[1].Convert.ToOut(t[0]["On"]));
            Assert.Equal(12, StringSerializer.GetConverter(typeof(int)).FromOut("12"));
            // Column definitions written out by ToString and parsed into a new table must keep
            // their types. The string indexer on Columns returns the column index used here.
            StringTable copy = new StringTable();
            copy.Columns.Parse(t.Columns.ToString());
            Assert.Equal(typeof(bool), copy.Columns[copy.Columns["On"]].Type);
        }

        [Fact]
        public void XmlTableDocumentReadsBackNamesAndValues()
        {
            string path = Path.Combine(dir, "t.xml");
            XmlTableDocument doc = new XmlTableDocument();
            doc.New();
            // The table name and the third column name contain characters that cannot appear raw
            // in XML names, and the value contains markup characters. The round trip checks that
            // names and values are both escaped and restored.
            StringTable t = doc.CreateTable("People & Co");
            t.Columns.Add("Name", typeof(string));
            t.Columns.Add("Age", typeof(int));
            t.Columns.Add("2nd (alias)", typeof(string));
            t.AddRow("Smith & Sons <\"x\">", 40, "Smith");
            SaveAs(doc, path);

            XmlTableDocument back = new XmlTableDocument(path);
            Assert.True(back.Open());
            Assert.Equal("People & Co", back.Tables[0].Name);
            Assert.Equal("Smith & Sons <\"x\">", back.Tables[0][0]["Name"]);
            // Age comes back as the int 40, so the column type is stored along with the value.
            Assert.Equal(40, back.Tables[0][0]["Age"]);
            Assert.Equal("Smith", back.Tables[0][0]["2nd (alias)"]);
        }

        [Fact]
        public void StdPackDocumentOpensASavedPackAgain()
        {
            string path = Path.Combine(dir, "p.cpk");
            StdPackDocument doc = new StdPackDocument();
            doc.New();
            // Adds a channel to scan table 2. The test expects the channel's RxFrequency to be
            // 2000, the second number given.
            doc.Pack.AddChannel("Mobile & co", 1000, 2000, 2);
            doc.Pack.ScanTables[2].Name = "Home";
            SaveAs(doc, path);

            StdPackDocument back = new StdPackDocument(path);
            // Calling Open twice must still leave one label, one channel and one scan-table entry,
            // so a second open replaces the content instead of adding to it.
            back.Open();
            back.Open();
            Assert.Equal(new[] { "Mobile & co" }, back.Pack.Labels);
            Assert.Equal(1, back.Pack.Channels.Count);
            Assert.Equal(2000, back.Pack.Channels[0].RxFrequency);
            Assert.Equal("Home", back.Pack.ScanTables[2].Name);
            Assert.Single(back.Pack.ScanTables[2]);
        }

        [Fact]
        public void StdChannelPackSharesLabelsAndTracksScanTables()
        {
            StdChannelPack pack = new StdChannelPack();
            // "base" is used twice and must share one label index, and channel ids are handed out
            // as 1, 2, 3 in order. The trailing arguments name scan tables, which puts both a and
            // b into scan table 1.
            StdChannel a = pack.AddChannel("base", 1, 1, 0, 1);
            StdChannel b = pack.AddChannel("mobile", 2, 2, 1);
            StdChannel c = pack.AddChannel("base", 3, 3);
            Assert.Equal(new[] { 1, 2, 3 }, new[] { a.ChannelId, b.ChannelId, c.ChannelId });
            Assert.Equal(a.LabelIndex, c.LabelIndex);
            Assert.Equal(2, pack.ScanTables[1].Count);
            // Removing b from Channels must also remove it from scan table 1, and it leaves
            // "mobile" unused.
            pack.Channels.Remove(b);
            Assert.Single(pack.ScanTables[1]);
            // CleanLabels drops the unused "mobile", and the next free id is 2, the gap left by b.
            pack.CleanLabels();
            Assert.Equal(new[] { "base" }, pack.Labels);
            Assert.Equal(2, pack.Channels.GetNextChannelId());
        }

        [Fact]
        public void DocumentOpenFailsAndReleasesTheFileWhenTheReadFails()
        {
            string path = Path.Combine(dir, "empty.txt");
            // An empty file makes NonEmptyTextDocument's read fail.
            File.WriteAllText(path, "");
            NonEmptyTextDocument doc = new NonEmptyTextDocument(path);
            Assert.False(doc.Open());
            Assert.Equal(DocumentState.Closed, doc.State);
            // Opening with FileShare.None throws if the failed Open still holds the file, so this
            // line checks that the handle was released.
            new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Close();
        }

        [Fact]
        public void DocumentManagerCreatesSavesAndReopensTextDocuments()
        {
            string path = Path.Combine(dir, "a.txt");
            DocumentManager dm = new DocumentManager();
            // Saving a new document has no path yet, so the manager's DocumentSaveAsPath event
            // supplies one.
            dm.DocumentSaveAsPath += (s, e) => e.Path = path;
            TextDocument doc = (TextDocument)dm.New<TextDocument>("draft");
            // A new document's title is its name in angle brackets until it has a path.
            Assert.Equal("<draft>", doc.PathTitle);
            doc.Text = "hello";
            Assert.True(doc.HasChanged);
            Assert.True(doc.Save());
            Assert.Equal(path, doc.Path);
            Assert.False(doc.HasChanged);

            // Opening a path that is already open returns null and leaves the existing document
            // active.
            Assert.Null(dm.Open<TextDocument>(path));
            Assert.Same(doc, dm.ActiveDocument);
            // CloseAll must dispose every document and clear the active one.
            Assert.True(dm.CloseAll());
            Assert.Null(dm.ActiveDocument);
            Assert.True(doc.IsDisposed);

            TextDocument again = (TextDocument)dm.Open<TextDocument>(path);
            Assert.Equal("hello", again.Text);
            Assert.Null(dm.Open<TextDocument>(path));
            Assert.True(again.Close());
            Assert.Null(dm.ActiveDocument);

            // With a, b and c open and b active, closing c and then b must make a the active
            // document.
            Document first = dm.New<TextDocument>("a"), second = dm.New<TextDocument>("b");
            Document third = dm.New<TextDocument>("c");
            dm.ActiveDocument = second;
            Assert.True(third.Close());
            Assert.True(second.Close());
            Assert.Same(first, dm.ActiveDocument);
        }

        [Fact]
        public void SimpleXmlFormatterWritesWellFormedXml()
        {
            MemoryStream ms = new MemoryStream();
            // The root element is named after the type. Each field becomes a child element named
            // after its type, as "String" shows, with its value in a Value attribute.
            new SimpleXmlFormatter().Serialize(ms, new Swatch { Name = "a & b", Shade = Shade.Dark });
            XmlDocument xd = new XmlDocument();
            xd.LoadXml(System.Text.Encoding.UTF8.GetString(ms.ToArray()));
            Assert.Equal("Swatch", xd.DocumentElement.Name);
            Assert.Equal("a & b", xd.DocumentElement["String"].GetAttribute("Value"));
            Assert.Equal("Dark", xd.DocumentElement["Shade"].GetAttribute("Value"));
            ms = new MemoryStream();
            // A null string field is written as an empty Value attribute.
            new SimpleXmlFormatter().Serialize(ms, new Swatch());
            xd.LoadXml(System.Text.Encoding.UTF8.GetString(ms.ToArray()));
            Assert.Equal("", xd.DocumentElement["String"].GetAttribute("Value"));
            ms = new MemoryStream();
            new SimpleXmlFormatter().Serialize(ms, new List<string> { "a" });
            xd.LoadXml(System.Text.Encoding.UTF8.GetString(ms.ToArray()));
            // A generic type name contains a backquote, which is not valid in an XML name, so the
            // root must use the XmlConvert-encoded form of List`1.
            Assert.Equal(XmlConvert.EncodeLocalName("List`1"), xd.DocumentElement.Name);
        }

        [Fact]
        public void XmlSettingsRoundTripEnumArrayAndClassValues()
        {
            string path = Path.Combine(dir, "settings.xml");
            Settings s = new Settings { Format = SettingsFormat.Xml };
            // Persist writes the saved section to the file, and Fill reads it into a fresh
            // Settings.
            s.Save("S", new Palette());
            s.Persist(path);

            Settings r = new Settings { Format = SettingsFormat.Xml };
            r.Fill(path);
            // Every field is first set away from its initial value, so each assertion proves that
            // Load wrote the value.
            Palette back = new Palette { Main = Shade.Light, Swatches = null, Spare = null, Count = 0 };
            r.Load("S", back);
            Assert.Equal(Shade.Dark, back.Main);
            Assert.Equal("a & b", back.Swatches[0].Name);
            Assert.Equal(Shade.Dark, back.Swatches[0].Shade);
            Assert.Equal("spare", back.Spare.Name);
            Assert.Equal(5, back.Count);
        }
    }
}
