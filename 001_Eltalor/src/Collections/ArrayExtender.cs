/*
 * Extension helpers for arrays and strings. Take and Concat copy bytes with Buffer.BlockCopy, and
 * the other helpers loop over elements to average, scale, slice or walk a jagged array in one flat
 * sequence. Every helper that returns an array builds a new one and leaves its input unchanged.
 */
using System;
using System.Runtime.InteropServices;

namespace Eltalor.Collections
{
	public static class ArrayExtender
	{
		public delegate void DimIterator<dataT>(int index, dataT data);

		public static dataT[] Take<dataT>(this dataT[] d, int start, int count)
		{
			// Example: with length 5, start 2 and count 3, the check passes because 5 is not
			// greater than 5.
			if (start + count > d.Length)
			{
				throw new IndexOutOfRangeException("start + count must be less than the length of the array");
			}

			dataT[] d2 = new dataT[count];
			// BlockCopy offsets are in bytes, so element indexes are multiplied by the marshalled
			// size of the first element; Buffer.BlockCopy accepts only arrays of primitive types.
			int size = Marshal.SizeOf(d[0]);
			Buffer.BlockCopy(d, start * size, d2, 0, count * size);
			return d2;
		}

		public static dataT[] Concat<dataT>(this dataT[] d, dataT[] c2)
		{
			if (c2.Length == 0)
				return (dataT[])d.Clone();

			dataT[] d2 = new dataT[d.Length + c2.Length];
			int size = Marshal.SizeOf(c2[0]);
			Buffer.BlockCopy(d, 0, d2, 0, d.Length * size);
			Buffer.BlockCopy(c2, 0, d2, d.Length * size, c2.Length * size);
			return d2;
		}

		public static dataT[] Concat<dataT>(this dataT[] d, int index, dataT[] c2)
		{
			if (c2.Length == 0)
				return (dataT[])d.Clone();

			dataT[] d2 = new dataT[d.Length + c2.Length];
			int size = Marshal.SizeOf(c2[0]);
			Buffer.BlockCopy(d, 0, d2, 0, index * size);
			Buffer.BlockCopy(c2, 0, d2, index * size, c2.Length * size);
			// Example: d = {1,2,3}, index 1 and c2 = {9} copy {1}, then {9}, then {2,3}, which
			// gives {1,9,2,3}.
			Buffer.BlockCopy(d, index * size, d2, (index + c2.Length) * size, (d.Length - index) * size);
			return d2;
		}

		public static dataT Last<dataT>(this dataT[] d)
		{
			return d[d.Length - 1];
		}

		public static double Average<dataT>(this dataT[] d, int start, int length)
			where dataT : struct
		{
			// Summing in decimal lets integer and floating inputs share one path; {1,2} with
			// length 2 gives 1.5.
			decimal sum = 0;

			for (int i = start; i < start + length; i++)
			{
				sum += Convert.ToDecimal(d[i]);
			}

			return (double)(sum / length);
		}

		public static void Iterate<dataT>(this dataT[][] dd, DimIterator<dataT> iterator)
		{
			// The index keeps counting across rows, so rows of length 2 and 3 give indexes 0 to 4.
			int index = 0;
			for (int i = 0; i < dd.Length; i++)
			{
				dataT[] d = dd[i];
				for (int j = 0; j < d.Length; j++)
				{
					iterator(index++, d[j]);
				}
			}
		}

		public static dataT[] Scale<dataT>(this dataT[] d, double s)
			where dataT : struct
		{
			dataT[] d2 = new dataT[d.Length];
			for (int i = 0; i < d2.Length; i++)
			{
				// Each value goes through double and back to dataT via Convert.ChangeType.
				d2[i] = (dataT)Convert.ChangeType(Convert.ToDouble(d[i]) * s, typeof(dataT));
			}

			return d2;
		}

		/// <summary>
		/// Use this function in lieu of the subset multiarray constructors in vista.
		/// </summary>
		public static T[] Slice<T>(this T[] source, int start, int end)
		{
			// A negative end counts back from the length, and end is exclusive: length 5, start 1
			// and end -1 give elements 1 to 3.
			if (end < 0)
			{
				end = source.Length + end;
			}
			int len = end - start;

			// Return new array.
			T[] res = new T[len];
			for (int i = 0; i < len; i++)
			{
				res[i] = source[i + start];
			}

			return res;
		}

		/// <summary>
		/// For strings
		/// </summary>
		public static string Slice(this string source, int start, int end)
		{
			// Uses the same negative-end rule as the array Slice.
			if (end < 0)
			{
				end = source.Length + end;
			}
			int len = end - start;
			return source.Substring(start, len);
		}

	}
}
