/*
 * Checks the string and byte-list helpers: path endings, byte-exact ASCII conversion, number
 * splitting, character search and shortening.
 */
using System.Collections.Generic;
using System.IO;
using Eltalor;
using Xunit;

namespace Tests
{
    public class StringExtenderTests
    {
        [Fact]
        public void PathsEndInOneSeparator()
        {
            char sep = Path.DirectorySeparatorChar;
            Assert.Equal("a" + sep, "a".ToPath());
            Assert.Equal("a" + sep, ("a" + sep + sep).ToPath());
            // An empty string becomes just the separator, and any run of trailing separators
            // collapses to one.
            Assert.Equal(sep.ToString(), "".ToPath());
        }

        [Fact]
        public void DeviceTextKeepsEveryByte()
        {
            byte[] bytes = "\r\nOK\r\n".ToBytesAscii();
            Assert.Equal(6, bytes.Length);
            Assert.Equal("\r\nOK\r\n", new List<byte>(bytes).ToAscii());
            // ToAsciiAN writes control bytes as two hex digits in angle brackets, so CR and LF
            // show as <0D> and <0A>.
            Assert.Equal("OK<0D><0A>", new List<byte>(bytes).GetRange(2, 4).ToAsciiAN());
        }

        [Fact]
        public void NumbersAreFoundAndSplit()
        {
            Assert.True(StringExtender.IsNumberOnly("9600", false));
            Assert.False(StringExtender.IsNumberOnly("COM1", false));
            // NumberSplit cuts off the trailing digits as one group, so COM10 keeps 10 whole
            // rather than splitting after the 1.
            Assert.Equal(new[] { "COM", "10" }, StringExtender.NumberSplit("COM10"));
            Assert.Equal(new[] { "/dev/ttyS", "3" }, StringExtender.NumberSplit("/dev/ttyS3"));
        }

        [Fact]
        public void ContainsFindsAnyCharacterIncludingNul()
        {
            Assert.True("ab\0".Contains(new char[] { 'x', '\0' }));
            Assert.False("abc".ContainsASCII(new char[] { ',', '"' }));
            Assert.True("a.b".Contains('.'));
        }

        [Fact]
        public void ReduceShortensToWidthWithSuffix()
        {
            Assert.Equal("abcdef", "abcdef".Reduce(6, "..."));
            // At width 5 the three-character suffix leaves room for two characters, ab; at width 0
            // nothing is left, suffix included.
            Assert.Equal("ab...", "abcdef".Reduce(5, "..."));
            Assert.Equal("", "abcdef".Reduce(0, "..."));
            Assert.Equal("COM1", "COM1;9600".Remove(";9600"));
        }
    }
}
