/*
 * Keeps the lines of a text editor in a linked list with a current line node and a cursor position
 * X, Y, so callers can read a range of lines, step between line nodes and insert characters at the
 * cursor.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Eltalor;

namespace Eltalor.Windows.Forms.Editor
{
    class LineBuffer
    {
        int maxLines;
        LinkedList<string> lines = new LinkedList<string>();
        LinkedListNode<string> current = null;

        public LineBuffer(int maxLines)
        {
            this.maxLines = maxLines;
        }

        public string[] Slice(int start, int end)
        {
            // Returns the lines with index from start up to but excluding end; an end at or before
            // start yields an empty array.
            return lines.Skip(start).Take(end - start).ToArray();
        }
        public int X { get; private set; }
        public int Y { get; private set; }
        public void SetXY(int x, int y)
        {
            X = x;
            Y = y;
        }

        /// <summary>
        /// Walks offset nodes forward for a positive value and backward for a negative one;
        /// stepping past either end gives null, and any further step throws NullReferenceException.
        /// </summary>
        LinkedListNode<string> SkipToLine(LinkedListNode<string> current, int offset)
        {
            if (offset >= 0)
            {
                for (int i = 0; i < offset; i++)
                    current = current.Next;
            }
            else
            {
                for (int i = 0; i < Math.Abs(offset); i++)
                    current = current.Previous;
            }

            return current;
        }

        public void Insert(char ch, bool overwrite)
        {
            // Inserts at column X of the current line, or with overwrite replaces the char there,
            // then advances X by one, so consecutive calls type from left to right.
            if (overwrite && X < current.Value.Length)
                current.Value = current.Value.Remove(X, 1);
            current.Value = current.Value.Insert(X++, ch.ToStr());
        }
    }
}
