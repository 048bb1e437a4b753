/*
 * Provides a common base for firmware image providers: subclasses parse a stream into CodeSection
 * arrays through Fill(Stream) and write them back through Export, while this class opens the
 * backing file, deep-copies sections and serves one section at a time as a byte source. The file
 * path is the part of PType.FullName before the first ';'. Callers must pick a section with
 * SetActiveSection before Length, ReadByte or Read, and one read cursor serves every section.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Eltalor.IO;

namespace Eltalor.Boot
{
    public abstract class FileProvider : IProvider, ISource
    {
        public FileProvider(PType ptype)
        {
            this.PType = ptype;
            // Starts as an empty array, so CopyTo and subclass Export loops see no sections rather
            // than null before Fill runs.
            this.Sections = new CodeSection[0];
        }

        public PType PType { get; private set; }

        public CodeSection[] Sections { get; private set; }
        protected void SetSections(CodeSection[] sections)
        {
            this.Sections = sections;
        }

        protected enum Radix { Hex, Oct, Dec }

        protected int ToInt32(string value, Radix radix)
        {
            int result = -1;

            switch (radix)
            {
                case Radix.Hex:
                    result = int.Parse(value, System.Globalization.NumberStyles.HexNumber);
                    break;
                case Radix.Dec:
                    result = int.Parse(value);
                    break;
            }

            return result;
        }


        /// <summary>
        /// Starts at -1, which is no valid index, so Length, ReadByte and Read throw until
        /// SetActiveSection is called; changing section does not reset readIndex.
        /// </summary>
        private int currentSection = -1;
        public virtual void SetActiveSection(int section)
        {
            this.currentSection = section;
        }
        public virtual int BaseAddress { get; set; }

        public bool Fill()
        {
            // Without a ';' there is no file path to open, so nothing is read and false is
            // returned.
            if (this.PType.FullName.Contains(';'))
            {
                string name = this.PType.FullName.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)[0];
                using (FileStream fs = new FileStream(name, FileMode.Open, FileAccess.Read))
                {
                    this.Fill(fs);
                    fs.Close(); 
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// Only sections are copied, each Data array cloned so the two providers do not share
        /// buffers; the target keeps its own PType and is itself returned. A target that is not a
        /// FileProvider gives null.
        /// </summary>
        public IProvider CopyTo(IProvider provider)
        {
            if (provider is FileProvider)
            {
                FileProvider fp = (FileProvider)provider;

                List<CodeSection> sections = new List<CodeSection>();
                foreach (CodeSection section in this.Sections)
                {
                    sections.Add(new CodeSection()
                    {
                        Start = section.Start,
                        End = section.End,
                        Offset = section.Offset,
                        Data = (byte[])section.Data.Clone()
                    });
                }
                fp.Sections = sections.ToArray();

                return fp;
            }
            return null;
        }

        public abstract void Export(Stream stream);
        public abstract void Fill(Stream stream);

        private long readIndex = 0;

        public long Length { get { return this.Sections[this.currentSection].Data.Length; } }

        public long Seek(int offset, SeekOrigin origin)
        {
            switch (origin)
            {
                case SeekOrigin.Begin: this.readIndex = offset; break;
                case SeekOrigin.Current: this.readIndex += offset; break;
                // End counts from the last byte: with Length 10 and offset 0 the cursor lands on
                // 9.
                case SeekOrigin.End: this.readIndex = this.Length - 1 + offset; break;
            }
            return this.readIndex;
        }

        public int ReadByte()
        {
            // -1 marks the end of the active section, as Stream.ReadByte does.
            if (this.readIndex >= this.Length) return -1;
            return this.Sections[this.currentSection].Data[this.readIndex++];
        }

        public int Read(byte[] data, int start, int length)
        {
            // The copy is cut to what remains: with Length 10, cursor 8 and length 4, two bytes
            // are copied and 2 is returned.
            int copylen = (this.readIndex + length) > this.Length ? (int)(this.Length - this.readIndex) : length;
            Buffer.BlockCopy(this.Sections[this.currentSection].Data, (int)this.readIndex,
                data, start, copylen);
            this.readIndex += copylen;
            return copylen;
        }
    }
}
