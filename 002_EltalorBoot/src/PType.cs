/*
 * Describes a provider file by base type, type, target, version, extension and last write time,
 * and renders it as text that Parse can read back. The constructor builds Name and a longer
 * FullName, each optionally prefixed by the file path and "; ". Parse splits a FullName-shaped
 * string on ';', ',' and '.' and feeds the parts back into the constructor. The string layout
 * built here and the one Parse expects must change together.
 */
using System;
using System.IO;

namespace Eltalor.Boot
{
    public sealed class PType
    {
        /// <summary>
        /// Name and FullName start as null, and C# concatenation treats null as empty, so without
        /// absolute they hold only the type text. With absolute and file "x.bin", Name becomes
        /// "x.bin; " + Type + "." + Target + ", " + Version + ", .bin", and FullName gets the full
        /// path plus BaseType in the same way.
        /// </summary>
        public PType(string file, ProviderBaseType btype, ProviderType type, ProviderType defaultType, string version, string target, bool absolute)
        {

            // The extension keeps its leading dot (".bin"), which Parse relies on when it rebuilds
            // a placeholder file name from the text after the last '.'.
            string ext = Path.GetExtension(file);
            string fileName = Path.GetFileName(file);

            Version = BVersion.Parse(version);

            Target = target;
            // The file is touched only for its last write time; Parse may pass a made-up "temp"
            // name here, so Date is not tied to an existing file in that case.
            Date = File.GetLastWriteTime(file);

            BaseType = btype;
            Type = type;
            Extension = ext;

            // An Unknown type falls back to the caller's default; Parse passes Unknown as the
            // default, so a parsed Unknown stays Unknown.
            if (Type == ProviderType.Unknown)
                Type = defaultType;

            if (absolute)
            {
                Name = fileName + "; ";
                FullName = Path.GetFullPath(file) + "; ";
            }

            Name += Type + "." + Target + ", " + Version + ", " + ext;
            FullName += BaseType + "." + Type + "." + Target + ", " + Version + ", " + ext;

        }

        public string Target { get; private set; }
        public BVersion Version { get; private set; }
        public DateTime Date { get; private set; }
        public string FullName { get; private set; }
        public string Name { get; private set; }
        public ProviderType Type { get; private set; }
        public ProviderBaseType BaseType { get; private set; }
        public string Extension { get; private set; }

        /// <summary>
        /// Returns the short Name, not FullName, so ToString output lacks BaseType and cannot be
        /// given back to Parse.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Parses with absolute set, so a path segment, if present, is kept in the rebuilt Name and
        /// FullName.
        /// </summary>
        public static PType Parse(string fullname)
        {
            return Parse(fullname, true);
        }

#pragma warning disable S3776
        /// <summary>
        /// Expects the FullName layout "[path; ]BaseType.Type.Target, Version, ext". With a path
        /// there are two ';' segments and ary[1] holds the type text; without one there is a single
        /// segment. Enum.Parse throws on a name that is not a member, and missing segments throw
        /// index errors.
        /// </summary>
        public static PType Parse(string fullname, bool absolute)
        {
            string[] ary = fullname.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            int len = ary.Length - 1;
            string filepath = "";

            // One segment means no path, so a placeholder "temp" plus the trailing extension is
            // used; for text ending ", .bin" this gives "temp.bin".
            if (len == 1)
                filepath = ary[0];
            else //len is 0
                filepath = "temp" + fullname.Substring(fullname.LastIndexOf('.'));

            
            string[] typeAndVersion = ary[len].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            // The type part is split on '.', so a Target that itself contains a dot keeps only its
            // first piece.
            string[] typeAry = typeAndVersion[0].Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
            
            ProviderBaseType btype = (ProviderBaseType)Enum.Parse(typeof(ProviderBaseType), typeAry[0]);
            ProviderType type = (ProviderType)Enum.Parse(typeof(ProviderType), typeAry[1]);
            string target = typeAry[2].Trim();
            string version = typeAndVersion[1].Trim();

            // The rebuilt type is absolute only when a path segment was present and the caller
            // asked for it; otherwise the path still supplies the extension and date but is left
            // out of Name and FullName.
            return new PType(filepath, btype, type, ProviderType.Unknown, version, target, (len == 1 && absolute));
        }
#pragma warning restore S3776
    }
}
