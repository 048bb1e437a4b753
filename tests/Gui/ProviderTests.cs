/*
 * Checks the provider rules the form's jobs rely on, mostly straight through ProviderFactory and
 * the providers without any form. It covers how type, target and version are read from a name and
 * then from the contents, and how a .mif reads into sections and exports back. It also covers the
 * .bin each kind exports, and adding, exporting, loading and extracting bundles. Files are written
 * into dir, which Dispose removes.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Eltalor.Boot;
using Eltalor.Boot.Providers;
using Xunit;

namespace Tests.Gui
{
    /// <summary>
    /// The file provider rules the program's jobs rest on.
    /// </summary>
    public class ProviderTests : IDisposable
    {
        readonly string dir = Ui.Dir();

        public void Dispose() { Directory.Delete(dir, true); }

        [Fact]
        public void TypeTargetAndVersionComeFromNameThenContents()
        {
            // The name alone decides here, since the contents are 16 zero bytes; version 3.1 is
            // padded to 3.1.0.
            PType named = ProviderFactory.GetFullType(Ui.Write(dir, "radio-dsp-3.1.bin", new byte[16]));
            Assert.Equal(ProviderType.LegacyDSP, named.Type);
            Assert.Equal("radio", named.Target);
            Assert.Equal("3.1.0", named.Version.ToString());

            // This name is taken as it stands: the target reads "x9 abc" and the digits 123 read
            // as 1.2.3, with a trailing letter kept, as in 1.2.3b.
            PType data = ProviderFactory.GetFullType(Ui.Write(dir, "abcdata_123(x9).mif", new byte[0]));
            Assert.Equal("x9 abc", data.Target);
            Assert.Equal("1.2.3", data.Version.ToString());
            Assert.Equal("1.2.3b", ProviderFactory.GetFullType(Ui.Write(dir, "abcdata_123b.mif", new byte[0])).Version.ToString());

            // Names without the pattern fall back to contents: a framed source is LegacySource and
            // 64 zero bytes are Unknown. The .cpk and .bdl extensions decide even for empty files,
            // and .hex throws exactly Exception, the only type Assert.Throws accepts here.
            Assert.Equal(ProviderType.LegacySource, ProviderFactory.GetFullType(Ui.Write(dir, "image2.bin", Ui.Source(new byte[10]))).Type);
            Assert.Equal(ProviderType.Unknown, ProviderFactory.GetFullType(Ui.Write(dir, "image3.bin", new byte[64])).Type);
            Assert.Equal(ProviderType.LegacyPack, ProviderFactory.GetFullType(Ui.Write(dir, "x.cpk", new byte[0])).Type);
            Assert.Equal(ProviderType.Bundle, ProviderFactory.GetFullType(Ui.Write(dir, "x.bdl", new byte[0])).Type);
            Assert.Throws<Exception>(() => ProviderFactory.GetFullType(Ui.Write(dir, "x.hex", new byte[0])));
        }

        static NiosMIFProvider Mif(string path, string text)
        {
            File.WriteAllText(path, text);
            NiosMIFProvider mif = new NiosMIFProvider(ProviderFactory.GetFullType(path));
            // Fill reads the file into Sections and BaseAddress, so callers can inspect them at
            // once.
            mif.Fill();
            return mif;
        }

        [Fact]
        public void MifExportReadsBackAsTheSameSections()
        {
            // The appended line puts word BBAA at address 0x100; the assertions expect it as a
            // second section at byte 0x200 holding AA then BB.
            string text = Ui.Mif(new byte[] { 1, 2, 3, 4, 5, 6 }, 0x100).Replace("END;", " 00000100 : BBAA;\nEND;");
            NiosMIFProvider mif = Mif(Path.Combine(dir, "radio-core-1.5.mif"), text);
            Assert.Equal(new[] { 0x100, 0x200 }, mif.Sections.Select(s => s.Start));
            // End is one past the last byte, 0x100 + 6 = 0x106, while the export's comment shows
            // the inclusive range 0x100-0x105.
            Assert.Equal(new[] { 0x106, 0x202 }, mif.Sections.Select(s => s.End));
            Assert.Equal(new byte[] { 0xAA, 0xBB }, mif.Sections[1].Data);
            Assert.Equal(0x100, mif.BaseAddress);

            MemoryStream ms = new MemoryStream();
            mif.Export(ms);
            string exported = Encoding.ASCII.GetString(ms.ToArray());
            Assert.Contains("/* 0x00000100-0x00000105 */", exported);
            // The export, read back as a new file, must give the same starts, ends, data and base.
            NiosMIFProvider back = Mif(Path.Combine(dir, "radio-core-1.6.mif"), exported);
            Assert.Equal(mif.Sections.Select(s => s.Start + "-" + s.End + ":" + BitConverter.ToString(s.Data)),
                back.Sections.Select(s => s.Start + "-" + s.End + ":" + BitConverter.ToString(s.Data)));
            Assert.Equal(0x100, back.BaseAddress);
        }

        static byte[] BinExport(string path)
        {
            FileProvider provider = ProviderFactory.Create(path);
            provider.Fill();
            MemoryStream ms = new MemoryStream();
            ((FileProvider)provider.CopyTo(new LegacyBinaryProvider(null))).Export(ms);
            return ms.ToArray();
        }

        [Fact]
        public void BinExportIsRawForCoreAndDspAndFramedForSource()
        {
            Assert.Equal(Ui.Core(), BinExport(Ui.Write(dir, "radio-core-1.bin", Ui.Core())));
            Assert.Equal(Enumerable.Repeat((byte)9, 300), BinExport(Ui.Write(dir, "radio-dsp-1.bin", Enumerable.Repeat((byte)9, 300).ToArray())));
            byte[] payload = Enumerable.Range(0, 500).Select(i => (byte)i).ToArray();
            Assert.Equal(Ui.Source(payload), BinExport(Ui.Write(dir, "radio-source-1.bin", Ui.Source(payload))));
            // A source .mif at base 0x40 exports the same framed bytes as the .bin source, so the
            // base does not appear in the output.
            Assert.Equal(Ui.Source(payload), BinExport(Ui.Write(dir, "radio-source-2.mif", Encoding.ASCII.GetBytes(Ui.Mif(payload, 0x40)))));
        }

        [Fact]
        public void BundleAddExportLoadAndExtract()
        {
            string core = Ui.Write(dir, "radio-core-1.2.3.bin", Ui.Core());
            string mif = Ui.Write(dir, "radio-source-2.2.mif", Encoding.ASCII.GetBytes(Ui.Mif(new byte[] { 1, 2 }, 0)));
            BundleProvider bundle = new BundleProvider(null);
            bundle.Add(ProviderFactory.GetFullType(core), core);
            bundle.Add(ProviderFactory.GetFullType(mif), mif);
            Exception unknown = Assert.Throws<Exception>(() => bundle.Add(ProviderFactory.GetFullType(Ui.Write(dir, "x.bin", new byte[64])), mif));
            Assert.Equal("Provider type must be known.", unknown.Message);

            string path = Path.Combine(dir, "radio-bundle-1.bdl");
            using (FileStream fs = new FileStream(path, FileMode.Create)) bundle.Export(fs);

            BundleProvider back = (BundleProvider)ProviderFactory.Create(path);
            // Each entry is kind, provider type and target, then a three-part version and the
            // original extension, in the order added.
            Assert.Equal(new[] { "Core.LegacyCore.radio, 1.2.3, .bin", "Source.LegacySource.radio, 2.2.0, .mif" }, back.GetContents());
            back.Extract(Path.Combine(dir, "out"));
            // Every section's End equals its Start plus its data length.
            Assert.All(back.Sections, s => Assert.Equal(s.Start + s.Data.Length, s.End));
            Assert.Equal(Ui.Core(), File.ReadAllBytes(Path.Combine(dir, "out", "radio-core-1.2.3.bin")));
            // Extracted names carry the version in three parts, so 2.2 becomes
            // radio-source-2.2.0.mif, with the bytes unchanged.
            Assert.Equal(File.ReadAllBytes(mif), File.ReadAllBytes(Path.Combine(dir, "out", "radio-source-2.2.0.mif")));
        }

        [Fact]
        public void BundleAddOfAFolderTakesTheImagesItKnows()
        {
            string folder = Directory.CreateDirectory(Path.Combine(dir, "images")).FullName;
            Ui.Write(folder, "radio-core-1.2.3.bin", Ui.Core());
            Ui.Write(folder, "radio-source-2.0.bin", Ui.Source(new byte[10]));
            Ui.Write(folder, "x.bin", new byte[64]);
            Ui.Write(folder, "notes.txt", new byte[3]);
            BundleProvider bundle = new BundleProvider(null);
            // Adding a folder takes the two known images and skips x.bin, which is Unknown, and
            // notes.txt.
            bundle.Add(folder);
            // Entries are paired with their section lengths and sorted so file order cannot
            // matter: the core is 120832 bytes, and the 10-byte source payload becomes 256.
            var entries = bundle.Contents.Zip(bundle.Sections, (c, s) => c + ":" + s.Data.Length).OrderBy(e => e);
            Assert.Equal(new[] { "Core.LegacyCore.radio, 1.2.3, .bin:120832", "Source.LegacySource.radio, 2.0.0, .bin:256" }, entries);
        }
    }
}
