using System;
using System.Collections.Generic;
using System.Text;
using System.Collections;

namespace Eltalor.Collections
{
	/// <summary>
	/// A dynamic array of bytes.  Allows pushing and popping values to the end. Allows pulling and requeuing values from/to the beginning.
	/// </summary>
	public class ByteCollection : ICollection<byte>
	{
		/// <summary>
		/// Works on a snapshot of the array, start and length taken at creation; later pushes or
		/// pulls are not seen.
		/// </summary>
		public class Enumerator : IEnumerator<byte>
		{
			byte[] mData;
			int mIndex = -1;
			int mLength;
			int mStart;

			public Enumerator(ByteCollection bc)
			{
				this.mData = bc.mData;
				this.mLength = bc.mLength;
				this.mStart = bc.mStart;
			}

			public byte Current
			{
				get
				{
					try
					{
						// Reading before MoveNext or after the end turns the index error into
						// InvalidOperationException.
						return mData[mStart + mIndex];
					}
					catch (IndexOutOfRangeException)
					{
						throw new InvalidOperationException();
					}
				}
			}

			public void Dispose()
			{
			}

			object System.Collections.IEnumerator.Current
			{
				get { return Current; }
			}

			public bool MoveNext()
			{
				mIndex++;
				return (mIndex < mLength);
			}

			public void Reset()
			{
				mIndex = -1;
			}
		}

		/// <summary>
		/// With this capacity the expand size is 256.
		/// </summary>
		const int DEFAULT_CAPACITY = 1024;

		byte[] mData;
		/// <summary>
		/// Buffer growth is rounded up to whole multiples of this; it is one quarter of the
		/// starting capacity, never less than 1.
		/// </summary>
		int mExpandSize;
		int mLength;
		/// <summary>
		/// Index of the first live byte; Pull moves it forward instead of shifting the data.
		/// </summary>
		int mStart;

		public ByteCollection(byte[] data)
			: this(data.Length)
		{
			// Takes the caller's array as is, then Expand copies it into a larger array, so later
			// writes do not touch the original.
			mData = data;
			mLength = data.Length;
			Expand(data.Length + mExpandSize);
		}

		object mLock = new object();

		public ByteCollection(int capacity)
		{
			mData = new byte[capacity];
			// For a capacity of 1024 this gives 256; for 0 to 7 it gives 1.
			mExpandSize = Math.Max(1, capacity / 4);
		}

		/// <summary>
		/// Allocates enough room for 1024 bytes and resizes itself if necessary.
		/// </summary>
		public ByteCollection()
			: this(DEFAULT_CAPACITY)
		{
		}

		/// <summary>
		/// Gets or sets a value counted from the beginning of the array without removing it.  The first byte in the list is at index 0.
		/// </summary>
		public byte this[int index]
		{
			get
			{
				byte val;
				lock (mLock)
				{
					if (index >= mLength || index < 0)
						throw new IndexOutOfRangeException();
					val = mData[mStart + index];
				}
				return val;
			}

			set
			{
				lock (mLock)
				{
					if (index >= mLength)
					{
						// Writing past the end grows the collection; the unset bytes in between
						// read as zero.
						Expand(mStart + index + 1);
						mLength = index + 1;
					}
					mData[mStart + index] = value;
				}
			}
		}

		private void Expand(int amount)
		{
			// Returns without copying when the requested size fits in the current array.
			if (amount < mData.Length)
				return;

			// Rounds up to the next multiple past the request; for 1025 with step 256 this gives
			// 1280.
			int newSize = (amount / mExpandSize + 1) * mExpandSize;

			byte[] copy = new byte[newSize];
			// Copies from mStart to the end of the old array, so already pulled bytes are dropped
			// and the data moves to index 0.
			Buffer.BlockCopy(mData, mStart, copy, 0, mData.Length - mStart);
			mData = copy; copy = null;
			mStart = 0;

			System.GC.Collect();
		}

		/// <summary>
		/// stores value at the end of the array.
		/// </summary>
		public void Add(byte item)
		{
			lock (mLock)
			{
				// Grows one step early, so the array always keeps at least one free byte at the
				// end.
				if (mStart + mLength + 1 >= mData.Length)
					Expand(mData.Length + 1);

				mData[mStart + mLength++] = item;
			}
		}

		/// <summary>
		/// stores value at the end of the array.
		/// </summary>
		public void Push(byte item)
		{
			lock (mLock)
			{
				if (mStart + mLength + 1 >= mData.Length)
					Expand(mData.Length + 1);

				mData[mStart + mLength++] = item;
			}
		}

		/// <summary>
		/// stores values at the end of the array.
		/// </summary>
		public void Push(byte[] items)
		{
			int i;
			lock (mLock)
			{
				// Grows to a size past the bytes already in use plus the new ones, so the copy
				// below stays in bounds.
				if (mStart + mLength + items.Length >= mData.Length)
					Expand(mStart + mData.Length + items.Length);

				for (i = 0; i < items.Length; i++)
					mData[mStart + mLength + i] = items[i];

				mLength += items.Length;
			}
		}

		public void Push(bool value)
		{
			Push((byte)(value ? 1 : 0));
		}

		public void Push(string ascii)
		{
			// ToByteArray is not shown here, so its encoding is not stated.
			Push(ascii.ToByteArray());
		}

		public void Push(char[] chars)
		{
			Push(chars.ToByteArray());
		}

		public void Push(Int16 data)
		{
			// BitConverter uses the machine's byte order, so Pop and Pull give back the same value
			// only on a machine with the same order.
			Push(BitConverter.GetBytes(data));
		}

		public void Push(int data)
		{
			Push(BitConverter.GetBytes(data));
		}

		public void Push(Int64 data)
		{
			Push(BitConverter.GetBytes(data));
		}

		public void Push(ushort data)
		{
			Push(BitConverter.GetBytes(data));
		}

		public void Push(uint data)
		{
			Push(BitConverter.GetBytes(data));
		}

		public void Push(ulong data)
		{
			Push(BitConverter.GetBytes(data));
		}

		public void Push(float data)
		{
			Push(BitConverter.GetBytes(data));
		}

		public void Push(double data)
		{
			Push(BitConverter.GetBytes(data));
		}



		/// <summary>
		/// removes and returns the value at the end of the array.
		/// </summary>
		public byte Pop()
		{
			byte val;
			lock (mLock)
				val = mData[mStart + --mLength];
			return val;
		}

		/// <summary>
		/// removes and returns an array of bytes from the end of the array.
		/// </summary>
		public byte[] Pop(int length)
		{
			byte[] ba = new byte[length];

			if (mLength - length < 0)
				throw new IndexOutOfRangeException();

			int i;
			lock (mLock)
			{
				for (i = 0; i < length; i++)
				{
					ba[i] = mData[mStart + mLength - length + i];
				}

				mLength -= length;
			}

			return ba;
		}

		public bool PopBoolean()
		{
			return (Pop() != 0) ? true : false;
		}


		public float PopSingle()
		{
			// Matches Push(float), which writes 4 bytes; a mismatch in width mixes up the values
			// that follow.
			return BitConverter.ToSingle(Pop(4), 0);
		}

		public double PopDouble()
		{
			return BitConverter.ToDouble(Pop(8), 0);
		}

		public Int16 PopInt16()
		{
			return BitConverter.ToInt16(Pop(2), 0);
		}

		public int PopInt32()
		{
			return BitConverter.ToInt32(Pop(4), 0);
		}

		public Int64 PopInt64()
		{
			return BitConverter.ToInt64(Pop(8), 0);
		}

		public ushort PopUInt16()
		{
			return BitConverter.ToUInt16(Pop(2), 0);
		}

		public uint PopUInt32()
		{
			return BitConverter.ToUInt32(Pop(4), 0);
		}

		public ulong PopUInt64()
		{
			return BitConverter.ToUInt64(Pop(8), 0);
		}

		public string PopAscii(int length)
		{
			return Pop(length).ToAscii();
		}

		public char[] PopAsciiCharArray(int length)
		{
			return PopAscii(length).ToCharArray();
		}

		public string PopString(int length)
		{
			return Pop(length).ToStr();
		}

		public char[] PopCharArray(int length)
		{
			return PopString(length).ToCharArray();
		}

		/// <summary>
		/// removes and returns a value from the beginning of the array.
		/// </summary>
		public byte Pull()
		{
			byte val;
			lock (mLock)
			{
				// The bytes before mStart stay in the array until Expand or Trim copies the data.
				val = mData[mStart++];
				mLength--;
			}
			return val;
		}

		/// <summary>
		/// removes and returns an array of bytes from the beginning of the array.
		/// </summary>
		public byte[] Pull(int length)
		{
			byte[] ba = new byte[length];

			if (mLength - length < 0)
				throw new IndexOutOfRangeException();

			int i;
			lock (mLock)
			{
				for (i = 0; i < length; i++)
				{
					ba[i] = mData[mStart + i];
				}
				mStart += length;
				mLength -= length;
			}

			return ba;
		}

		/// <summary>
		/// Reads the contents of the ByteCollection until a certain byte is detected.  Data is removed from the ByteCollection and returned in a new array.  The specified byte is not included in the array or removed from the ByteCollection.
		/// </summary>
		public byte[] PullUntil(byte b)
		{
			byte[] result = new byte[0];

			//find delimeter
			int end = mStart;
			// Walks whole-array indexes from mStart to the last live byte.
			for (int i = mStart; i < mStart + mLength; i++)
			{
				end = i;
				if (mData[i] == b)
					break;
			}

			//make a new array and copy data, only when the delimiter was found.
			if (end < mStart + mLength && mData[end] == b)
			{
				result = Pull(end - mStart);
			}

			return result;
		}

		public bool PullBoolean()
		{
			return (Pull() != 0) ? true : false;
		}

		public float PullSingle()
		{
			return BitConverter.ToSingle(Pull(4), 0);
		}

		public double PullDouble()
		{
			return BitConverter.ToDouble(Pull(8), 0);
		}

		public Int16 PullInt16()
		{
			return BitConverter.ToInt16(Pull(2), 0);
		}

		public int PullInt32()
		{
			return BitConverter.ToInt32(Pull(4), 0);
		}

		public Int64 PullInt64()
		{
			return BitConverter.ToInt64(Pull(8), 0);
		}

		public ushort PullUInt16()
		{
			return BitConverter.ToUInt16(Pull(2), 0);
		}

		public uint PullUInt32()
		{
			return BitConverter.ToUInt32(Pull(4), 0);
		}

		public ulong PullUInt64()
		{
			return BitConverter.ToUInt64(Pull(8), 0);
		}

		public string PullAscii(int length)
		{
			return Pull(length).ToAscii();
		}

		public char[] PullAsciiCharArray(int length)
		{
			return PullAscii(length).ToCharArray();
		}

		public string PullString(int length)
		{
			return Pull(length).ToStr();
		}

		public char[] PullCharArray(int length)
		{
			return PullString(length).ToCharArray();
		}

		/// <summary>
		/// deletes all data in the ByteCollection and sets its length to 0.  Does not free the memory.
		/// </summary>
		public void Clear()
		{
			lock (mLock)
			{
				mLength = 0;
				// Resetting the start also makes the space freed by Pull usable again.
				mStart = 0;
			}
		}

		/// <summary>
		/// adjusts the internal buffer to an even multiple of the expand size and removes space not in use.  This operation also copies the used data in the buffer.
		/// </summary>
		public void Trim()
		{
			// Always leaves at least one free step; a length of 300 with step 256 gives 512.
			int newSize = (mLength / mExpandSize + 1) * mExpandSize;

			byte[] copy = new byte[newSize];
			Buffer.BlockCopy(mData, mStart, copy, 0, mLength);
			mData = copy; copy = null;
			mStart = 0;
		}

		bool System.Collections.Generic.ICollection<byte>.Contains(byte item)
		{
			// Searches for the single byte as a one-byte sequence.
			return Contains(new byte[] { item });
		}

		public void CopyTo(byte[] array, int arrayIndex)
		{
			Buffer.BlockCopy(mData, mStart, array, arrayIndex, mLength);
		}

		/// <summary>
		/// The amount of bytes in the ByteCollection.
		/// </summary>
		public int Count
		{
			get { return mLength; }
		}

		/// <summary>
		/// The amount of bytes that can be stored without reallocating the internal buffer.
		/// </summary>
		public int Capacity
		{
			get { return mData.Length; }
		}

		bool System.Collections.Generic.ICollection<byte>.IsReadOnly
		{
			get { return false; }
		}

		bool System.Collections.Generic.ICollection<byte>.Remove(byte item)
		{
			throw new NotSupportedException();
		}

		public System.Collections.Generic.IEnumerator<byte> GetEnumerator()
		{
			return new Enumerator(this);
		}

		System.Collections.IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}

		/// <summary>
		/// copies the data to another array.
		/// </summary>
		public byte[] ToArray()
		{
			byte[] output;
			lock (mLock)
			{
				output = new byte[mLength];
				Buffer.BlockCopy(mData, mStart, output, 0, mLength);
			}
			return output;
		}

		/// <summary>
		/// Determines if the ByteCollection contains the specified array of bytes.
		/// </summary>
		public bool Contains(byte[] array)
		{
			int j = 0;
			for (int i = mStart; i < mLength + mStart; i++)
			{
				if (mData[i] == array[j++])
				{
					if (j == array.Length)
					{
						return true;
					}
				}
				else
				{
					// Goes back to one byte after where the partial match began.
					i -= j - 1;
					j = 0;
				}
			}

			return false;
		}
	}
}
