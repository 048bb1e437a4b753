/*
 * Tests the text utilities: the Protex pattern matcher with its captures and length substitution,
 * column text layout, command-line parsing with help output, CSV and XML field handling, and byte,
 * integer, version and enum helpers. Each test feeds literal input and compares with literal
 * output, so the expected strings show the exact formatting rules.
 */
using System;
using System.Drawing;
using Eltalor;
using Eltalor.Data;
using Eltalor.Text;
using Xunit;

namespace Tests.Core
{
    public class TextTests
    {
        [Fact]
        public void ProtexMatchesAndCapturesGroups()
        {
            // A backslash makes a colon literal, the leading * skips the text before "C", and the
            // bracketed {5} captures the five characters "03 FC" as group 0.
            Protex p = new Protex("*C\\:Current\\:[{5}]\r");
            Assert.True(p.Match("E! ss C:Current:03 FC\r", false));
            Assert.Equal("03 FC", p[0].ToAscii());
            // The alternation accepts A, two characters and N. The named group captures "1x2",
            // which is read back with the string indexer.
            p = new Protex("(EXACT|A??N)[name:#?#]");
            Assert.True(p.Match("A12N1x2"));
            Assert.Equal("1x2", p["name"].ToAscii());
            Assert.False(p.Match("B12N1x2"));
            // An escaped colon inside a group is captured with the rest of the group.
            p = new Protex("[x\\:y]");
            Assert.True(p.Match("x:y"));
            Assert.Equal("x:y", p[0].ToAscii());
            // {1} and {0,} give an exact count and an open count of characters between the
            // literals.
            Assert.True(new Protex("A{1}B{0,}C").Match("AxBxyC"));
        }

        [Fact]
        public void ProtexLengthSubstitutionReadsTheCapturedGroup()
        {
            // {$(len)} takes its count from the group named len. A count of 3 makes data exactly
            // "ABC", and a fourth character before X fails the match.
            Protex p = new Protex("[len:#][data:{$(len)}]X");
            Assert.True(p.Match("3ABCX"));
            Assert.Equal("ABC", p["data"].ToAscii());
            Assert.False(p.Match("3ABCDX"));
            // $0 refers to the first group by index. With a trailing comma, {$0,} means at least
            // that many characters, so "2ABCX" matches but "2AX" has too few.
            p = new Protex("[#]{$0}");
            Assert.True(p.Match("2AB"));
            Assert.False(p.Match("2ABC"));
            p = new Protex("[#]{$0,}X");
            Assert.True(p.Match("2ABCX"));
            Assert.False(p.Match("2AX"));
        }

        [Fact]
        public void TextLayoutWrapsColumnsSideBySide()
        {
            // Width 20 with columns of 5 and 12. Each cell is padded to its column with a space
            // between columns, and "three" wraps to a second line with the first column left
            // blank.
            TextLayout tl = new TextLayout(20);
            tl.AddColumns(5, 12);
            tl.Add("key", "one two three");
            Assert.Equal(new[] { "key   one two     ", "      three       " }, Array.ConvertAll(tl.Lines, l => l.TrimEnd('\r', '\n')));
        }

        [Fact]
        public void TextLayoutCutsLongWordsAndWorksWithoutWidth()
        {
            TextLayout tl = new TextLayout(10);
            // A word longer than a line is cut into 8-character pieces, and the last piece is
            // padded.
            tl.Add("abcdefghijklmnopqrstuvwxyz");
            Assert.Equal(new[] { "abcdefgh", "ijklmnop", "qrstuvwx", "yz      " }, Array.ConvertAll(tl.Lines, l => l.TrimEnd('\r', '\n')));
            // With no width given, the text stays on one line.
            tl = new TextLayout();
            tl.Add("no width here");
            Assert.Equal("no width here", tl.Lines[0].TrimEnd('\r', '\n'));
        }

        /// <summary>
        /// Runs a fresh ConsoleHelper with one required argument and one required key, collecting
        /// its output in a MemoryLogger. ran[0] is set only when the body sees the expected key and
        /// argument.
        /// </summary>
        static string RunConsole(bool[] ran, params string[] args)
        {
            ConsoleHelper ch = new ConsoleHelper("tool", args, 80);
            MemoryLogger log = new MemoryLogger();
            ch.RegisterLogger(log);
            ch.AddArgument("file", "input file", ArgumentType.Compulsory);
            ch.AddKey("o", "output file", ArgumentType.Compulsory);
            ch.Run(c => { ran[0] = c.Keys["-o"] == "out.txt" && c.Arguments[0] == "in.bin"; return null; });
            return log.Log;
        }

        [Fact]
        public void ConsoleHelperParsesArgumentsAndPrintsHelp()
        {
            bool[] ran = new bool[1];
            RunConsole(ran, "-o:out.txt", "in.bin");
            Assert.True(ran[0]);
            // "-?" prints usage, which shows the argument in brackets and the key as "-o:[value]".
            string help = RunConsole(ran, "-?");
            Assert.Contains("[file]", help);
            Assert.Contains("-o:[value]", help);
        }

        [Fact]
        public void ConsoleHelperReportsTooManyArguments()
        {
            bool[] ran = new bool[1];
            // A third positional argument is reported and the body never runs.
            Assert.Contains("Too many arguments.", RunConsole(ran, "-o:out.txt", "in.bin", "extra"));
            Assert.False(ran[0]);
        }

        [Fact]
        public void CsvQuotesFieldsThatHoldTheSeparator()
        {
            // Fields holding a comma or a quote are wrapped in quotes, and an inner quote is
            // doubled.
            Assert.Equal("\"a,b\",c,\"x\"\"y\"", CSV.CreateRow(new[] { "a,b", "c", "x\"y" }));
            Assert.Equal("a,b", CSV.FieldToString("\"a,b\""));
        }

        [Fact]
        public void XmlFieldToStringDecodesCharacterReferences()
        {
            // Hex and decimal character references are decoded, including U+FFFF, and an "&" that
            // starts no reference is kept as it is.
            Assert.Equal("A\u20AC\uFFFF<", XML.FieldToString("&#x41;&#x20AC;&#65535;&#60;"));
            Assert.Equal("R&D&", XML.FieldToString("R&D&"));
        }

        [Fact]
        public void WordConverterNegatesTheGivenRange()
        {
            byte[] data = { 0xAA, 0x00, 0x01, 0xBB };
            // Negates the two bytes at offsets 1 and 2 as one value: 00 01 becomes FF FF, and the
            // bytes outside that range are left untouched.
            WordConverter.TwosComplement(data, 1, 2);
            Assert.Equal(new byte[] { 0xAA, 0xFF, 0xFF, 0xBB }, data);
        }

        [Fact]
        public void ConvertExReadsAndWritesFixedFields()
        {
            // ToString stops at the first zero byte. GetBytes pads with zeros up to 4 bytes,
            // ToCharArrayFixed starts at offset 1 and pads with spaces, and ToSingleArray reads
            // only whole 4-byte floats, ignoring the two trailing bytes.
            Assert.Equal("AB", ConvertEx.ToString(new byte[] { 65, 66, 0, 67 }, 0, 4));
            Assert.Equal(new byte[] { 65, 66, 0, 0 }, ConvertEx.GetBytes("AB".ToCharArray(), 4));
            Assert.Equal("bc  ", new string("abc".ToCharArrayFixed(1, 4)));
            Assert.Equal(new[] { 1f }, ConvertEx.ToSingleArray(new byte[] { 0, 0, 0x80, 0x3F, 9, 9 }));
        }

        [Fact]
        public void IntExtenderFlipsByteOrder()
        {
            Assert.Equal(0x44332211, 0x11223344.Flip());
            Assert.Equal((short)0x3412, ((short)0x1234).Flip());
        }

        [Fact]
        public void BVersionParsesAllParts()
        {
            // Reads four numeric parts and a tag that follows a space.
            BVersion v = BVersion.Parse("1.2.3.4 beta");
            Assert.Equal(new object[] { 1, 2, 3, 4, "beta" }, new object[] { v.Major, v.Minor, v.Revision, v.Build, v.Tag });
        }

        [Fact]
        public void EnumExtenderFindsFlags()
        {
            FontStyle fs = FontStyle.Bold | FontStyle.Italic;
            Assert.True(fs.Contains(FontStyle.Italic));
            Assert.False(fs.Contains(FontStyle.Underline));
        }
    }
}
