/*
 * Holds the set of scan-table numbers a channel belongs to as a boolean indexer, and converts it
 * to and from comma-separated text, where "None" means empty.
 */
using System;
using System.Collections.Generic;
using Eltalor.Collections;

namespace Eltalor.Data.B2050
{
    public class ScantableGroup
    {
        private SortedList<int> scantables = new SortedList<int>();

        public ScantableGroup()
        {
            
        }

        /// <summary>
        /// Setting true adds the number only if it is absent, so repeated assignment keeps a single
        /// entry; setting false removes it.
        /// </summary>
        public bool this[int index]
        {
            get
            {
                return scantables.Contains(index);
            }
            set
            {
                if (value)
                {
                    if (!scantables.Contains(index))
                        scantables.Add(index);
                }
                else
                {
                    scantables.Remove(index);
                }
            }
        }

        public void Clear()
        {
            scantables.Clear();
        }

        /// <summary>
        /// Joins the entries in list order, e.g. {3, 7} gives "3, 7", a form Parse reads back.
        /// </summary>
        public override string ToString()
        {

            string s;
            if (scantables.Count == 0)
            {
                s = "None";
            }
            else
            {
                s = scantables[0].ToString();
                for (int i = 1; i < scantables.Count; i++)
                {
                    s += ", " + scantables[i];
                }
            }
            return s;
        }

        /// <summary>
        /// Commas and spaces both separate numbers, so "3,7" and "3 7" both give {3, 7}. The group
        /// is cleared first, so when int.Parse throws FormatException on a non-numeric token, only
        /// the entries added before it remain.
        /// </summary>
        public void Parse(string str)
        {
            var s = str.Trim();
            this.Clear();

            if (s != "None" && s != "")
            {
                string[] split = s.Split(new char[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < split.Length; i++)
                {
                    scantables.Add(int.Parse(split[i]));
                }
            }
        }
    }
}
