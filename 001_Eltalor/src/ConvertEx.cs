/*
 * Converts between primitive arrays and raw bytes, and between text and single-byte characters.
 * The array-to-bytes and bytes-to-array copies use Buffer.BlockCopy, so the bytes follow the
 * machine's native order. The IntoByteArray overloads build the same bytes and copy them into a
 * caller's buffer at an offset. The string helpers treat each char as one byte and pad or cut text
 * to a fixed length.
 */
using System;
using System.Text;

namespace Eltalor
{
    public static class ConvertEx
    {
        /// <summary>
        /// Converts a int array to a byte array.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <returns>Byte array.</returns>
        public static byte[] ToByteArray(int[] data)
        {
            // Each int becomes 4 bytes in native order; on a little-endian machine {1} gives 1, 0,
            // 0, 0.
            int len = sizeof(int);
            byte[] dest = new byte[data.Length * len];

            Buffer.BlockCopy(data, 0, dest, 0, data.Length * len);

            return dest;
        }

        /// <summary>
        /// Converts a short array to a byte array.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <returns></returns>
        public static byte[] ToByteArray(short[] data)
        {
            int len = sizeof(short);
            byte[] dest = new byte[data.Length * len];

            Buffer.BlockCopy(data, 0, dest, 0, data.Length * len);

            return dest;
        }

        public static byte[] ToByteArray(float[] data)
        {
            // sizeof(byte) is 1, so this is 4 bytes per float, and dest.Length is the byte count
            // that BlockCopy expects.
            byte[] dest = new byte[data.Length * (sizeof(float) / sizeof(byte))];

            Buffer.BlockCopy(data, 0, dest, 0, dest.Length);

            return dest;
        }

        public static byte[] ToByteArray(double[] data)
        {
            byte[] dest = new byte[data.Length * (sizeof(double) / sizeof(byte))];

            Buffer.BlockCopy(data, 0, dest, 0, dest.Length);

            return dest;
        }

        public static byte[] ToByteArray(this string ascii)
        {
            // Convert.ToByte throws OverflowException for any char above 255, so only single-byte
            // text converts.
            byte[] dest = new byte[ascii.Length];

            for (int i = 0; i < dest.Length; ++i)
                dest[i] = Convert.ToByte(ascii[i]);

            return dest;
        }

        public static byte[] ToByteArray(this char[] chars)
        {
            byte[] dest = new byte[chars.Length];

            // The cast keeps the low 8 bits without checking, so char 0x141 becomes 0x41.
            for (int i = 0; i < dest.Length; ++i)
                dest[i] = (byte)chars[i];

            return dest;
        }

        public static void IntoByteArray(int value, byte[] dest, int start)
        {
            // BitConverter gives native-order bytes; BlockCopy throws ArgumentException if dest
            // has no room for them at start.
            byte[] temp = BitConverter.GetBytes(value);

            Buffer.BlockCopy(temp, 0, dest, start, temp.Length);
        }

        public static void IntoByteArray(float value, byte[] dest, int start)
        {
            byte[] temp = BitConverter.GetBytes(value);

            Buffer.BlockCopy(temp, 0, dest, start, temp.Length);
        }

        public static void IntoByteArray(double value, byte[] dest, int start)
        {
            byte[] temp = BitConverter.GetBytes(value);

            Buffer.BlockCopy(temp, 0, dest, start, temp.Length);
        }
        

        public static void IntoByteArray(string value, byte[] dest, int start)
        {
            // Resolves to the string overload, so chars above 255 throw here as well.
            byte[] temp = ToByteArray(value);

            Buffer.BlockCopy(temp, 0, dest, start, temp.Length);
        }

        public static void IntoByteArray(int[] value, byte[] dest, int start)
        {
            byte[] temp = ToByteArray(value);

            Buffer.BlockCopy(temp, 0, dest, start, temp.Length);
        }

        public static void IntoByteArray(float[] value, byte[] dest, int start)
        {
            byte[] temp = ToByteArray(value);

            Buffer.BlockCopy(temp, 0, dest, start, temp.Length);
        }

        public static void IntoByteArray(double[] value, byte[] dest, int start)
        {
            byte[] temp = ToByteArray(value);

            Buffer.BlockCopy(temp, 0, dest, start, temp.Length);
        }

        public static void IntoByteArray(byte[] value, byte[] dest, int start)
        {
            Buffer.BlockCopy(value, 0, dest, start, value.Length);
        }

        public static float[] ToSingleArray(byte[] data)
        {
            // Trailing bytes that do not fill a whole float are dropped: 10 bytes give 2 floats.
            float[] dest = new float[data.Length / sizeof(float)];

            Buffer.BlockCopy(data, 0, dest, 0, dest.Length * sizeof(float));

            return dest;
        }

        public static float[] ToSingleArray(double[] data)
        {
            float[] dest = new float[data.Length];

            // Narrowing to float loses precision, and doubles beyond the float range become
            // infinity.
            for (int i = 0; i < data.Length; ++i)
                dest[i] = Convert.ToSingle(data[i]);

            return dest;
        }

        public static float[] ToSingleArray(decimal[] data)
        {
            float[] dest = new float[data.Length];

            for (int i = 0; i < data.Length; ++i)
                dest[i] = Convert.ToSingle(data[i]);

            return dest;
        }

        public static double[] ToDoubleArray(decimal[] data)
        {
            double[] dest = new double[data.Length];

            for (int i = 0; i < data.Length; ++i)
                dest[i] = Convert.ToDouble(data[i]);

            return dest;
        }

        public static double[] ToDoubleArray(float[] data)
        {
            double[] dest = new double[data.Length];

            for (int i = 0; i < data.Length; ++i)
                dest[i] = data[i];

            return dest;
        }

        public static double[] ToDoubleArray(byte[] data)
        {
            // As with floats, a trailing group of fewer than 8 bytes is ignored.
            double[] dest = new double[data.Length / sizeof(double)];

            Buffer.BlockCopy(data, 0, dest, 0, dest.Length * sizeof(double));

            return dest;
        }

        public static char[] ToCharArray(byte[] data, int start, int length)
        {
            char[] dest = new char[length];

            // Each byte becomes the char with the same code; start + length past the end of data
            // throws IndexOutOfRangeException.
            for (int i = 0; i < dest.Length; ++i)
                dest[i] = Convert.ToChar(data[i + start]);

            return dest;
        }
        
        private static  char[] ToCharArray(String value, int startIndex, int length, char fillChar)
        {
            char[] dest = new char[length];

            // This check runs before any padding, so an empty value throws even though the result
            // would be all fill characters.
            if (startIndex >= value.Length)
                throw new ArgumentOutOfRangeException("startIndex");

            for (int i = 0; i < length; ++i)
            {
                // Copies what remains of value and pads the rest: "abc" from 1 with length 4 and
                // fill '*' gives "bc**".
                if (i < value.Length - startIndex)
                    dest[i] = value[startIndex + i];
                else
                    dest[i] = fillChar;
            }

            return dest;
        }

        private static char[] ToCharArray(String value, int startIndex, int length)
        {
            char[] dest = new char[length];

            for (int i = 0; i < length; ++i)
                dest[i] = ' ';

            // Unlike the fill overload, an empty value returns all spaces without checking
            // startIndex.
            if (value.Length == 0)
                return dest;

            if (startIndex >= value.Length)
                throw new ArgumentOutOfRangeException("startIndex");


            // Stops at whichever ends first, the text or the length: "abc" from 0 with length 5
            // gives "abc" and two spaces, and from 1 with length 2 gives "bc".
            for (int i = 0; i < value.Length - startIndex && i < length; ++i)
                dest[i] = value[startIndex + i];

            return dest;
        }

        public static char[] ToCharArrayFixed(this String value, int startIndex, int length)
        {
            return ToCharArray(value, startIndex, length);
        }

        public static char[] ToCharArrayFixed(this String value, int startIndex, int length, char fillChar)
        {
            return ToCharArray(value, startIndex, length, fillChar);
        }


        public static String ToString(byte[] data, int start, int length)
        {
            char[] chars = ToCharArray(data, start, length);

            var result = new String(chars);

            // Cuts at the first NUL, so zero-padded fixed-width fields come back without their
            // padding: bytes 'h', 'i', 0, 'x' give "hi".
            var index = result.IndexOf('\0');

            if (index > -1)
                return result.Substring(0, index);

            return result;
        }

        public static byte[] GetBytes(char[] data, int length)
        {
            byte[] dest = new byte[length];

            for (int i = 0; i < dest.Length; ++i)
            {
                // Positions past the chars are zero-filled, and chars past length are dropped;
                // Convert.ToByte throws for chars above 255.
                if (i < data.Length)
                    dest[i] = Convert.ToByte(data[i]);
                else
                    dest[i] = 0;
            }

            return dest;
        }

        public static byte[] GetBytes(char[] data)
        {
            return GetBytes(data, data.Length);
        }
    }
}
