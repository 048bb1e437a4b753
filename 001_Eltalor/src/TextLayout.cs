/*
 * Lays text out in fixed-width columns. Add wraps each cell's text to its column width, places the
 * wrapped cells side by side with a gutter between them, pads each row to the window width, and
 * appends the rows to Result and Lines. AddColumns and ClearColumns change the layout, so a caller
 * can switch layouts between rows while the output keeps accumulating. Clear drops the output but
 * keeps the columns.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Eltalor
{
    // Auto-formats strings, and word wraps.
    // Usage: Declare, set column widths, gutter size, gutter char. Add strings.

    // CANNOT NOT SPECIFY EMPTY COLUMNS.

	public class TextLayout
    {
        /*
        ------------------
        | One two thr    |  Column widths must be 2,3,11
        | ee-- --foo hi  |
        ------------------
        */

        private int gutter = 1;
        private char gutterChar = ' ';
        private int windowWidth;
        string result;
        private List<Column> columns = new List<Column>();
        /// <summary>
        /// True while the single full-width column from the constructor or ClearColumns is in
        /// place; the first AddColumns call replaces it rather than adding to it.
        /// </summary>
        private bool def = true;
        private List<string> lines = new List<string>();

		struct Column
		{
			public int Index;
			public int Width;

			public Column(int index, int width)
			{
				Index = index; 
				Width = width;
			}
		}

        public TextLayout(int windowWidth)
        {
            if (windowWidth > -1 && windowWidth < 2)
            {
                throw new Exception("Window width must be -1 or a value greater than 2");
            }
            else
            {
                // Two characters are taken off the given width, e.g. TextLayout(80) starts with
                // one 78-wide column.
                this.windowWidth = windowWidth - 2;
                columns.Add(new Column(0, windowWidth - 2));
                def = true;
                result = "";
            }
        }

        public TextLayout()
            : this(-1)
        {
        }
        /// <summary>
        /// Each new column is clamped to what is left of the window after the existing columns plus
        /// one gutter each. With width 78 and gutter 1, AddColumns(1, 18, 78) gives 1, 18 and 78 -
        /// (2 + 19) = 57. When the window width is not positive, the widths are taken as given.
        /// </summary>
        public void AddColumns(params int[] width)
        {
            for (int i = 0; i < width.Length; i++)
            {
                if (def) columns.Clear();
                def = false;
                int tot = 0;
                for (int j = 0; j < columns.Count; j++)
                {
                    tot += columns[j].Width + gutter;
                }
                if (windowWidth > 0)
                {
                    columns.Add(new Column(columns.Count, width[i] > windowWidth - tot ? windowWidth - tot : width[i]));
                }
                else
                {
                    columns.Add(new Column(columns.Count, width[i]));
                }
            }
        }

        public void ClearColumns()
        {
            columns.Clear();
            columns.Add(new Column(0, windowWidth));
            def = true;
        }

        public void Clear()
        {
            result = "";
            lines.Clear();
        }

        /// <summary>
        /// Blank adds an all-empty row; Separator fills each column with dashes of its own width,
        /// leaving the gutters as they are. Other values add nothing.
        /// </summary>
        public void Add(TLItem item)
        {
            switch (item)
            {
                case TLItem.Blank:
                    Add();
                    break;
                case TLItem.Separator:
                    string[] sep = new string[columns.Count];
                    for (int i = 0; i < columns.Count; i++)
                    {
                        sep[i] = new string('-', columns[i].Width);
                    }
                    Add(sep);
                    break;

            }
        }

        public void Add()
        {
            string[] blank = new string[columns.Count];

            for (int i = 0; i < columns.Count; i++)
            {
                blank[i] = "";
            }

            Add(blank);
        }

        // Takes a string or strings, word wraps all the strings based on column size and adds it to the result.
        // Result can be thought of as all the rows in the text box concatenated into 1 string.
        public void Add(params string[] strs)
        {
            // Each entry holds one column's wrapped rows, each row already padded to the column
            // width.
            List<string[]> strLines = new List<string[]>();

            StringBuilder sb = new StringBuilder();
            int maxlength = 0;

            // Columns beyond the strings given get an empty cell, and strings beyond the column
            // count are ignored; the row count is the tallest wrapped cell.
            for (int i = 0; i < columns.Count; i++)
            {
                if (i < strs.Length)
                    strLines.Add(FormatString(columns[i].Width, strs[i]));
                else
                    strLines.Add(FormatString(columns[i].Width, ""));

                maxlength = Math.Max(strLines[strLines.Count - 1].Length, maxlength);
            }

            for (int row = 0; row < maxlength; row++)
            {
                for (int i = 0; i < columns.Count; i++)
                {
                    if (row < strLines[i].Length)
                        sb.Append(strLines[i][row]);
                    else
                        sb.Append(' ', columns[i].Width);

                    // The gutter character is centred in the gutter width: with Gutter 4, leftPad is 1,
                    // giving one space, the character, then two spaces. No gutter follows the last
                    // column.
                    if (i < columns.Count - 1 && gutter > 0)
                    {

                        int leftPad = (gutter - 1) / 2;
                        if (leftPad > 0)
                            sb.Append(' ', leftPad);

                        sb.Append(gutterChar, 1);

                        if (gutter - leftPad - 1 > 0)
                            sb.Append(' ', gutter - leftPad - 1);
                    }
                }

                // Short rows are padded with spaces up to the window width; wider rows are left as
                // they are.
                if (sb.Length < windowWidth)
                    sb.Append(' ', windowWidth - sb.Length);

                sb.AppendLine();
                result += sb.ToString();
                lines.Add(sb.ToString());
                // The builder is emptied so it can be reused for the next row.
                sb.Remove(0, sb.Length);
            }
        }

        // Now wraps text, and can handle multiple lines.
        private string[] FormatString(int width, string str)
        {
            // A column without a width (no window width given) is not wrapped or padded.
            if (width < 1)
                return str.Split(new char[] { '\n' });

            // An empty cell still yields one row of spaces so the column keeps its width.
            if (str == "")
            {
                return new string[] { new string(' ', width) };
            }

            string[] temp;
            StringBuilder linebuffer = new StringBuilder();

            temp = StringExtender.ToStr(WordWrap(width, str.ToCharArray())).Split(new char[] { '\n' });

            // Each wrapped piece is padded to exactly width. A piece longer than width, left by
            // WordWrap when a word had no space to break at, is cut at width and the remainder
            // goes round again as the next row.
            for (int i = 0; i < temp.Length; i++)
            {
                if (temp[i].Length < width)
                {
                    linebuffer.Append(temp[i]);
                    linebuffer.Append(' ', width - temp[i].Length);
                }
                else if (temp[i].Length > width)
                {
                    linebuffer.Append(temp[i].Substring(0, width));
                    temp[i] = temp[i].Substring(width);
                    i--;
                }
                else
                    linebuffer.Append(temp[i]);

                linebuffer.Append('\n');
            }

            // Splitting again picks up the newlines inserted for over-long pieces;
            // RemoveEmptyEntries drops the empty piece after the final newline.
            temp = linebuffer.ToString().Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            return temp;
        }

        // Wordwrap algorithm that takes a char[] and returns one with a lf instead of a space
        // when breaking a word
        private char[] WordWrap(int width, char[] ch)
        {
            // lastSpace holds the index of the last space since the last break. When the running count
            // reaches width, that space becomes a newline and the count restarts at the characters
            // after it. With width 5, "ab cd ef" becomes "ab\ncd\nef". Without a space the count
            // just restarts, leaving an over-long piece for FormatString to cut. Carriage returns
            // become spaces first, so they also serve as break points.
            int linewidth = 0;
            int lastSpace = -1;
            for (int i = 0; i < ch.Length; i++)
            {
                if (ch[i] == '\n')
                    linewidth = 0;

                if (ch[i] == '\r')
                    ch[i] = ' ';

                if (ch[i] == ' ')
                    lastSpace = i;

                if ((linewidth = linewidth + 1) == width)
                {
                    if (lastSpace != -1)
                    {
                        ch[lastSpace] = '\n';
                        linewidth = i - lastSpace;
                    }
                    else
                    {
						linewidth = 0;
                    }
                    lastSpace = -1;
                }
            }
            return ch;
        }

        public int Gutter { get { return gutter; } set { gutter = value; } }
        public char GutterChar { get { return gutterChar; } set { gutterChar = value; } }
        /// <summary>
        /// Every row in it ends with the newline added by AppendLine.
        /// </summary>
        public string Result { get { return result; } }
        /// <summary>
        /// Returns a new array, so callers cannot change the stored rows.
        /// </summary>
        public string[] Lines { get { return lines.ToArray(); } }
	}
}
