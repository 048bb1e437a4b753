/*
 * Extension helpers on collections: add an item only when Contains finds no equal item, or step an
 * integer up or down until the collection no longer contains it. All three rely on the
 * collection's own Contains, so their cost follows that collection's lookup cost.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;

namespace Eltalor.Collections
{
    /// <summary>
    /// ICollection<T> Extenders
    /// </summary>
    public static class CollectionExtender
    {
        public static bool AddSingle<dataT>(this ICollection<dataT> col, dataT t)
        {
            if (col.Contains(t))
            {
                return false;
            }
            col.Add(t);
            return true;
        }

        public static int IncUntilNotFound(this ICollection<int> col, int value)
        {
            // Steps upward one value at a time, so for {1, 2, 3} and a start of 2 the loop returns
            // 4; a start not in the collection is returned unchanged.
            while (col.Contains(value))
            {
                value++;
            }
            return value;
        }

        public static int DecUntilNotFound(this ICollection<int> col, int value)
        {
            while (col.Contains(value))
            {
                value--;
            }
            return value;
        }
    }

}
