using System;
using System.Text;

namespace Eltalor
{
    /// <summary>
    /// Extender of simple value type, that gives number of simple methods like Flip(for the byte Endian).
    /// </summary>
    public static class IntExtender
    {
        #region Flip the byte Endian

        /// <summary>
        /// Flip the byte endian orders.
        /// </summary>
        /// <param name="value">a number to be converted</param>
        public static short Flip(this short value)
        {
            // Swaps the two bytes; 0x1234 becomes 0x3412. Masking after the shift keeps sign
            // extension of a negative value out of the low byte.
            return (short)(((value >> 8) & 0x00FF) + ((value << 8) & 0xFF00));
        }

        /// <summary>
        /// Flip the byte endian orders.
        /// </summary>
        /// <param name="value">a number to be converted</param>
        public static int Flip(this int value)
        {
            // Reverses all four bytes; 0x11223344 becomes 0x44332211. The last term masks after
            // shifting so a negative input's sign bits do not leak in; the first term can set the
            // sign bit of the result.
            return ((value & 0x000000FF) << 24) + ((value & 0x0000FF00) << 8) + ((value & 0x00FF0000) >> 8) + ((value >> 24) & 0x000000FF);
        }

        /// <summary>
        /// Flip the byte endian orders.
        /// </summary>
        /// <param name="value">a number to be converted</param>
        public static long Flip(this long value)
        {
            // Reverses all eight bytes; 0x0102030405060708 becomes 0x0807060504030201. The final
            // mask drops the sign bits an arithmetic shift of a negative value brings in.
            return (((value & 0x00000000000000FF) << 56)
                | ((value & 0x000000000000FF00) << 40)
                | ((value & 0x0000000000FF0000) << 24)
                | ((value & 0x00000000FF000000) << 8)
                | ((value & 0x000000FF00000000) >> 8)
                | ((value & 0x0000FF0000000000) >> 24)
                | ((value & 0x00FF000000000000) >> 40)
                | ((value >> 56) & 0x00000000000000FF)
                );
        }

        /// <summary>
        /// Flip the byte endian orders.
        /// </summary>
        /// <param name="value">a number to be converted</param>
        public static ushort Flip(this ushort value)
        {
            // Swaps the two bytes; 0xABCD becomes 0xCDAB.
            return (ushort)(((value >> 8) & 0x00FF) + ((value << 8) & 0xFF00));
        }

        /// <summary>
        /// Flip the byte endian orders.
        /// </summary>
        /// <param name="value">a number to be converted</param>
        public static uint Flip(this uint value)
        {
            // Reverses all four bytes; 0xAABBCCDD becomes 0xDDCCBBAA. The shift is logical for
            // uint, so the mask on the last term only repeats what the shift already ensures.
            return ((value & 0x000000FF) << 24)
                + ((value & 0x0000FF00) << 8) + ((value & 0x00FF0000) >> 8) + ((value >> 24) & 0x000000FF);
        }

        /// <summary>
        /// Flip the byte endian orders.
        /// </summary>
        /// <param name="value">a number to be converted</param>
        public static ulong Flip(this ulong value)
        {
            // Reverses all eight bytes of an unsigned value; shifts are logical, so no sign bits
            // enter.
            return (((value & 0x00000000000000FF) << 56)
                | ((value & 0x000000000000FF00) << 40)
                | ((value & 0x0000000000FF0000) << 24)
                | ((value & 0x00000000FF000000) << 8)
                | ((value & 0x000000FF00000000) >> 8)
                | ((value & 0x0000FF0000000000) >> 24)
                | ((value & 0x00FF000000000000) >> 40)
                | ((value >> 56) & 0x00000000000000FF)
                );
        }
        #endregion

        #region ToByteArray

        /// <summary>
        /// Convert to the byte array.
        /// </summary>
        /// <param name="src">a number</param>
        /// <returns>the converted byte array</returns>
        /// <remarks>
        /// <para>Even though the return value is a byte array, the type of data contained in the value is not quite same as you think.</para>
        /// <para>This is just a wrapper method for BitConverter.GetBytes, though you could avoide to use the BitConverter class for the Extender concept.</para>
        /// </remarks>
        public static byte[] ToByteArray(this short src)
        {
            // The byte order of the result follows the machine, as BitConverter reports through
            // IsLittleEndian; use Flip first when a fixed order is needed.
            return BitConverter.GetBytes(src);
        }

        /// <summary>
        /// Convert to the byte array.
        /// </summary>
        /// <param name="src">a number</param>
        /// <returns>the converted byte array</returns>
        /// <remarks>
        /// <para>Even though the return value is a byte array, the type of data contained in the value is not quite same as you think.</para>
        /// <para>This is just a wrapper method for BitConverter.GetBytes, though you could avoide to use the BitConverter class for the Extender concept.</para>
        /// </remarks>
        public static byte[] ToByteArray(this int src)
        {
            return BitConverter.GetBytes(src);
        }

        /// <summary>
        /// Convert to the byte array.
        /// </summary>
        /// <param name="src">a number</param>
        /// <returns>the converted byte array</returns>
        /// <remarks>
        /// <para>Even though the return value is a byte array, the type of data contained in the value is not quite same as you think.</para>
        /// <para>This is just a wrapper method for BitConverter.GetBytes, though you could avoide to use the BitConverter class for the Extender concept.</para>
        /// </remarks>
        public static byte[] ToByteArray(this long src)
        {
            return BitConverter.GetBytes(src);
        }

        /// <summary>
        /// Convert to the byte array.
        /// </summary>
        /// <param name="src">a number</param>
        /// <returns>the converted byte array</returns>
        /// <remarks>
        /// <para>Even though the return value is a byte array, the type of data contained in the value is not quite same as you think.</para>
        /// <para>This is just a wrapper method for BitConverter.GetBytes, though you could avoide to use the BitConverter class for the Extender concept.</para>
        /// </remarks>
        public static byte[] ToByteArray(this ushort src)
        {
            return BitConverter.GetBytes(src);
        }

        /// <summary>
        /// Convert to the byte array.
        /// </summary>
        /// <param name="src">a number</param>
        /// <returns>the converted byte array</returns>
        /// <remarks>
        /// <para>Even though the return value is a byte array, the type of data contained in the value is not quite same as you think.</para>
        /// <para>This is just a wrapper method for BitConverter.GetBytes, though you could avoide to use the BitConverter class for the Extender concept.</para>
        /// </remarks>
        public static byte[] ToByteArray(this uint src)
        {
            return BitConverter.GetBytes(src);
        }

        /// <summary>
        /// Convert to the byte array.
        /// </summary>
        /// <param name="src">a number</param>
        /// <returns>the converted byte array</returns>
        /// <remarks>
        /// <para>Even though the return value is a byte array, the type of data contained in the value is not quite same as you think.</para>
        /// <para>This is just a wrapper method for BitConverter.GetBytes, though you could avoide to use the BitConverter class for the Extender concept.</para>
        /// </remarks>
        public static byte[] ToByteArray(this ulong src)
        {
            return BitConverter.GetBytes(src);
        }

        #endregion

    }
}
