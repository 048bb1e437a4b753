/*
 * Reads and writes a bundle that packs several image files into one stream: an int32 entry count,
 * then for each entry an int32 byte length and a BinaryWriter length-prefixed type string, then
 * every entry's bytes back to back in the same order. Contents holds the type strings and Sections
 * the bytes, index for index, and Fill, Clear and Add replace both together. Bundles are built
 * with Add, written with Export and split back into files with Extract.
 */
using System;
using System.IO;
using System.Collections.Generic;

using Eltalor.Boot;

namespace Eltalor.Boot.Providers
{
    public class BundleProvider : FileProvider
    {
        public BundleProvider(PType type)
            : base(type)
        {
            this.Contents = new string[0];
        }

        private string[] GetContents(Stream fs, out int[] lengths)
        {
            List<string> contents = new List<string>();
            List<int> eachlen = new List<int>();
            BinaryReader reader = new BinaryReader(fs);
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                int length = reader.ReadInt32();
                // ReadString reads the length-prefixed string that BinaryWriter.Write(string)
                // produces in WriteContents.
                string item = reader.ReadString();
                eachlen.Add(length);
                contents.Add(item);
            }

            lengths = eachlen.ToArray();
            return contents.ToArray();
        }

        /// <summary>
        /// Reads only the header from the file named before the first ';', leaves Contents
        /// unchanged, and throws NoFileReferenceException when FullName has no ';'.
        /// </summary>
        public string[] GetContents()
        {
            int[] lengths;
            string[] contents = new string[0];

            if (this.PType.FullName.Contains(';'))
            {
                string name = this.PType.FullName.Split(new[] { ';' })[0];
                using (FileStream fs = new FileStream(name, FileMode.Open, FileAccess.Read))
                {
                    contents = GetContents(fs, out lengths);
                }
            }
            else
            {
                throw new NoFileReferenceException(this.PType);
            }
            return contents;
        }

        public string[] Contents { get; private set; }

        public override void Fill(Stream fs)
        {
            List<CodeSection> sections = new List<CodeSection>();

            int[] lengths;
            string[] contents = GetContents(fs, out lengths);

            BinaryReader reader = new BinaryReader(fs);

            // The header has been consumed first, so each read starts at the entry's bytes; Start
            // and End record the stream positions around it.
            for (int i = 0; i < contents.Length; i++)
            {
                sections.Add(new CodeSection()
                {
                    Start = (int)fs.Position,
                    Data = reader.ReadBytes(lengths[i]),
                    End = (int)fs.Position,
                    Offset = 0
                });                
            }

            this.SetSections(sections.ToArray());
            this.Contents = contents;
        }

        public override void Export(Stream stream)
        {
            BinaryWriter bw = new BinaryWriter(stream);
            this.WriteContents(bw);
            foreach (CodeSection section in this.Sections)
            {
                bw.Write(section.Data);
            }
            bw.Flush();
            stream.Flush();
        }

        private void WriteContents(BinaryWriter bw)
        {
            // Writing starts at position 0 and uses Sections[i].Data.Length, so Sections must have
            // at least as many entries as Contents.
            bw.Seek(0, SeekOrigin.Begin);
            bw.Write(this.Contents.Length);
            for (int i = 0; i < this.Contents.Length; i++ )
            {
                bw.Write(this.Sections[i].Data.Length);
                bw.Write(this.Contents[i]);
            }
        }

        public void Extract(string directory)
        {
            // Loads the bundle from its own file first; with no ';' in FullName Fill returns false
            // and the current Contents and Sections are written instead.
            string dir = directory.ToPath();

            this.Fill();

            if (!Directory.Exists(dir))
                Directory.CreateDirectory(dir);

            for (int i = 0; i < this.Contents.Length; i++ )
            {
                // Each entry is named with ProviderFactory.Format of its type string and checked
                // by GetPathInside before the file is created.
                string ofile = GetPathInside(dir, ProviderFactory.Format(PType.Parse(this.Contents[i])));
                using (FileStream fs = new FileStream(ofile, FileMode.Create))
                {
                    using (BinaryWriter bw = new BinaryWriter(fs))
                    {
                        bw.Write(this.Sections[i].Data);
                        bw.Flush();
                    }
                }
            }
        }

        private static string GetPathInside(string dir, string file)
        {
            // The root gets a trailing separator so a sibling such as out2 does not pass as inside
            // out; a name like ../x.bin resolves above the root and throws. The comparison ignores
            // case.
            string root = Path.GetFullPath(string.IsNullOrEmpty(dir) ? "." : dir);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
                root += Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(dir + file);
            if (!full.StartsWith(root, StringComparison.OrdinalIgnoreCase))
                throw new Exception("Bundle entry " + file + " does not lie within " + dir + ".");
            return full;
        }

        public void Clear()
        {
            this.Contents = new string[0];
            this.SetSections(new CodeSection[0]);
        }

        /// <summary>
        /// Adds each file of the folder whose type ProviderFactory knows; other files (an unknown
        /// .bin, or an extension GetFullType refuses) are left out.
        /// </summary>
        public void Add(string directory)
        {
            foreach (string file in Directory.GetFiles(directory))
            {
                PType type;
                try
                {
                    type = ProviderFactory.GetFullType(file);
                }
                catch (Exception)
                {
                    continue;
                }
                if (type.Type != ProviderType.Unknown)
                    this.Add(type, file);
            }
        }

        public void Add(PType type, string filename)
        {
            List<string> contents = new List<string>();
            List<CodeSection> sections = new List<CodeSection>();

            if (type.Type != ProviderType.Unknown)
            {
                using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read))
                {
                    using (BinaryReader br = new BinaryReader(fs))
                    {
                        contents.AddRange(this.Contents);
                        contents.Add(PType.Parse(type.FullName, false).FullName);
                        sections.AddRange(this.Sections);
                        // The whole file becomes one section with default Start, End and Offset;
                        // only Data is written by Export.
                        sections.Add(new CodeSection()
                        {
                            Data = br.ReadBytes((int)fs.Length)
                        });

                        // Both arrays are replaced from new lists built from the old ones plus the
                        // new entry, keeping them index-aligned.
                        this.Contents = contents.ToArray();
                        this.SetSections(sections.ToArray());
                    }
                }
            }
            else
            {
                throw new Exception("Provider type must be known.");
            }
        }
    }
}
