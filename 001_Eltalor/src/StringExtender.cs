using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Eltalor
{
    /// <summary>
    /// Extender of strings and of the byte and char arrays that carry device text.
    /// </summary>
    public static class StringExtender
    {
        /// <summary>
        /// The path ending in exactly one directory separator, so a file name can be appended.
        /// </summary>
        public static string ToPath(this string path)
        {
            return path.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// One byte per character.
        /// </summary>
        public static byte[] ToBytesAscii(this string value)
        {
            return value.ToCharArray().ToByteArray();
        }

        /// <summary>
        /// One character per byte, control characters kept.
        /// </summary>
        public static string ToAscii(this byte[] data)
        {
            return new string(ConvertEx.ToCharArray(data, 0, data.Length));
        }

        public static string ToAscii(this List<byte> data)
        {
            return data.ToArray().ToAscii();
        }

        /// <summary>
        /// Printable rendering of device bytes: printable characters as they are, any other byte
        /// as its hex value in angle brackets, e.g. "OK&lt;0D&gt;&lt;0A&gt;".
        /// </summary>
        public static string ToAsciiAN(this byte[] data)
        {
            StringBuilder sb = new StringBuilder();
            foreach (byte b in data)
            {
                if (b >= 0x20 && b < 0x7F)
                    sb.Append((char)b);
                else
                    sb.Append("<" + b.ToString("X2") + ">");
            }
            return sb.ToString();
        }

        public static string ToAsciiAN(this List<byte> data)
        {
            return data.ToArray().ToAsciiAN();
        }

        public static string ToStr(this char[] chars)
        {
            return new string(chars);
        }

        public static string ToStr(this char ch)
        {
            return new string(ch, 1);
        }

        public static string ToStr(this byte[] data)
        {
            return data.ToAscii();
        }

        /// <summary>
        /// True when the text is not empty and holds digits only; allowDecimal also lets one
        /// decimal point through.
        /// </summary>
        public static bool IsNumberOnly(string value, bool allowDecimal)
        {
            if (value.Length == 0)
                return false;

            bool point = false;
            foreach (char c in value)
            {
                if (c == '.' && allowDecimal && !point)
                    point = true;
                else if (!Char.IsDigit(c))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Splits the text into its runs of digits and of non-digits, "COM10" gives {"COM", "10"}.
        /// </summary>
        public static string[] NumberSplit(string value)
        {
            List<string> parts = new List<string>();
            int start = 0;
            for (int i = 1; i <= value.Length; i++)
            {
                if (i == value.Length || Char.IsDigit(value[i]) != Char.IsDigit(value[start]))
                {
                    parts.Add(value.Substring(start, i - start));
                    start = i;
                }
            }
            return parts.ToArray();
        }

        /// <summary>
        /// True when any of the characters occurs in the text.
        /// </summary>
        public static bool ContainsASCII(this string value, char[] chars)
        {
            return value.IndexOfAny(chars) >= 0;
        }

        public static bool Contains(this string value, char[] chars)
        {
            return value.ContainsASCII(chars);
        }

        public static bool Contains(this string value, char ch)
        {
            return value.IndexOf(ch) >= 0;
        }

        /// <summary>
        /// Shortens the text to at most width characters, ending in the suffix when it was cut.
        /// </summary>
        public static string Reduce(this string value, int width, string suffix)
        {
            if (value.Length <= width)
                return value;
            if (width <= suffix.Length)
                return suffix.Substring(0, Math.Max(width, 0));
            return value.Substring(0, width - suffix.Length) + suffix;
        }

        /// <summary>
        /// The text without any occurrence of the given text.
        /// </summary>
        public static string Remove(this string value, string text)
        {
            return value.Replace(text, "");
        }
    }
}
