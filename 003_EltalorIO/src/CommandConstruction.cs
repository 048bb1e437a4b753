/******************************************************************************

    CommandConstruction.cs
    -
        Extension methods to aid in string creation.
    -
    v0.3.0.0

******************************************************************************/

using System;
using System.Linq;

namespace Eltalor.IO
{
    public static class CommandConstruction
    {
        /// <summary>
        /// Forces the string to be a particular length, fills in with ch
        /// </summary>
        /// <param name="str">String to process</param>
        /// <param name="start">Character to start cutting</param>
        /// <param name="length">How long to make the string</param>
        /// <param name="ch">Character to use to fill</param>
        /// <returns></returns>
        public static string Fixed(this string str, int start, int length, char ch)
        {
            return ConvertEx.ToCharArrayFixed(str, start, length, ch).ToStr();
        }

        public static string Fixed(this string str, int start, int length)
        {
            return ConvertEx.ToCharArrayFixed(str, start, length).ToStr();
        }

        public static string Fixed(this string str, int length, char ch)
        {
            return ConvertEx.ToCharArrayFixed(str, 0, length, ch).ToStr();
        }

        public static string Fixed(this string str, int length)
        {
            return ConvertEx.ToCharArrayFixed(str, 0, length).ToStr();
        }

        /// <summary>
        /// Zero-pads and then keeps only the first size characters. For example, 12345.Fixed(3)
        /// gives "123", and 7.Fixed(3) gives "007".
        /// </summary>
        public static string Fixed(this int num, int size)
        {
            string fmt = "D" + size.ToString();
            return num.ToString(fmt).Substring(0, size);
        }

        public static byte[] Bytes(this string str)
        {
            return str.ToBytesAscii();
        }

        //higher order trimming, keep up to a certain number of chars
        public static string Upto(this string str, int atmost)
        {
            int count = Math.Min(str.Length, atmost);
            if (count == 0)
                return "";
            char[] temp = new char[count];
            for (int i = 0; i < count; i++)
                temp[i] = str[i];
            return temp.ToStr();
        }

        /// <summary>
        /// Pads with trailing spaces up to atleast characters and never cuts. For example,
        /// "ab".Least(4) gives "ab  ", and "abcdef".Least(4) stays "abcdef".
        /// </summary>
        public static string Least(this string str, int atleast)
        {
            int count = Math.Max(str.Length, atleast);
            char[] temp = new char[count];

            for (int i = 0; i < atleast; i++)
                temp[i] = ' ';

            for (int i = 0; i < str.Length; i++)
                temp[i] = str[i];
            return temp.ToStr();
        }
    }
}
