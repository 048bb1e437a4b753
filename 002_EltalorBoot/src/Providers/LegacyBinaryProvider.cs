/*
 * Loads and saves single-section legacy binary images whose layout depends on PType.Type: core
 * images are a fixed block, DSP images the whole stream, and source images a length header
 * followed by data, stored with offset 0x020000. Export writes core and DSP data raw and adds the
 * header, GMH! trailer and zero padding to a source image.
 */
using System;
using System.IO;

namespace Eltalor.Boot.Providers
{
    public class LegacyBinaryProvider : FileProvider
    {
        /// <summary>
        /// 0x1D800 is 120832 bytes; ProviderFactory.GetBaseType also treats a header length of this
        /// size as a core.
        /// </summary>
        public const int CORE_SIZE = 0x1D800;

        public LegacyBinaryProvider(PType ptype)
            : base(ptype)
        {
        }

        public override void Fill(Stream stream)
        {
            CodeSection section = new CodeSection();
            int length = 0;
            byte[] header = new byte[4];
            switch (this.PType.Type)
            {
                case ProviderType.LegacyCore:
                    section.Start = 0;
                    stream.Seek(section.Start, SeekOrigin.Begin);
                    section.Offset = 0;
                    length = CORE_SIZE;
                    break;
                case ProviderType.LegacyDSP:
                    section.Start = 0;
                    stream.Seek(section.Start, SeekOrigin.Begin);
                    section.Offset = 0;
                    length = (int)stream.Length;
                    break;
                case ProviderType.LegacySource:
                    section.Start = 0;
                    stream.Seek(section.Start, SeekOrigin.Begin);
                    stream.Read(header, 0, 4);
                    // The header holds length minus one, so adding 1 restores the byte count; data
                    // starts after the 4-byte header.
                    length = BitConverter.ToInt32(header, 0).Flip() + 1;
                    stream.Seek(4, SeekOrigin.Begin);
                    section.Offset = 0x020000;
                    break;
            }
            // Any other type leaves length 0, giving an empty section.
            section.End = section.Start + length;
            section.Data = new byte[length];
            stream.Read(section.Data, 0, length);
            this.SetSections(new CodeSection[] { section });
        }

        public override void Export(Stream stream)
        {
            int index = 0;

            byte[] lhdr = (this.Sections[index].Data.Length - 1).Flip().ToByteArray();
            byte[] data = this.Sections[index].Data;

            // Fill gives core and DSP images offset 0 and reads them raw; only a source image
            // (offset 0x020000) carries the header, trailer and padding.
            if (this.Sections[index].Offset == 0)
            {
                stream.Write(data, 0, data.Length);
                return;
            }

            byte[] trailer = new byte[] { (byte)'G', (byte)'M', (byte)'H', (byte)'!' };
            // Padding rounds header, data and trailer up to a multiple of 256: 100 data bytes make
            // 108, so 148 zero bytes follow; when the sum is already a multiple, 256 are added.
            byte[] fill = new byte[256 - ((this.Sections[index].Data.Length + 8) % 256)];

            stream.Write(lhdr, 0, 4);
            stream.Write(data, 0, data.Length);
            stream.Write(trailer, 0, 4);
            stream.Write(fill, 0, fill.Length);
        }
    }
}
