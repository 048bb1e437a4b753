/*
 * Parses a version string into major, minor, revision and build numbers plus a trailing text tag,
 * and formats it back as text; Parse fills any missing part with 0 or an empty tag.
 */
using System;
using System.Text.RegularExpressions;

namespace Eltalor
{
    public class BVersion
    {

        public BVersion(Int32 major, Int32 minor, Int32 revision, Int32 build, String tag)
        {
            this.Major = major;
            this.Minor = minor;
            this.Revision = revision;
            this.Build = build;
            this.Tag = tag;
        }

        public Int32 Major { get; private set; }
        public Int32 Minor { get; private set; }
        public Int32 Revision { get; private set; }
        public Int32 Build { get; private set; }
        public String Tag { get; private set; }

        public static BVersion Parse(String value)
        {
            // Every group is optional, so the pattern always matches at position 0, possibly with
            // nothing. "1.2.3 beta" gives 1, 2, 3, 0 and "beta". "v1.2" gives 0.0.0 with the tag
            // "v1", because the tag group accepts letters and digits. A digit run too large for
            // Int32 makes Int32.Parse throw OverflowException.
            Regex regex = new Regex(@"(?<maj>[0-9]+)?(\.(?<min>[0-9]+))?(\.(?<rev>[0-9]+))?(\.(?<bld>[0-9]+))?(\s*(?<tag>[a-zA-Z0-9_\s]+))?");

            int maj = 0;
            int min = 0;
            int rev = 0;
            int bld = 0;
            String tag = "";

            var matches = regex.Match(value);

            if (matches.Groups["maj"].Value != "")
                maj = Int32.Parse(matches.Groups["maj"].Value.Trim());

            if (matches.Groups["min"].Value != "")
                min = Int32.Parse(matches.Groups["min"].Value.Trim());

            if (matches.Groups["rev"].Value != "")
                rev = Int32.Parse(matches.Groups["rev"].Value.Trim());

            if (matches.Groups["bld"].Value != "")
                bld = Int32.Parse(matches.Groups["bld"].Value.Trim());

            if (matches.Groups["tag"].Value != "")
                tag = matches.Groups["tag"].Value.Trim();

            return new BVersion(maj, min, rev, bld, tag);
        }      
        

        public override string ToString()
        {
            // Build is left out when it is 0, and the tag follows with no separator, so parsing
            // "1.2.3 beta" and printing it gives "1.2.3beta".
            return this.Major.ToString() + "." + Minor + "." + Revision + (this.Build == 0 ? "" : "." + this.Build) + this.Tag;
        }
    }
}
