using System.Text;

namespace Eltalor.Data
{
	/// <summary>
	/// Methods for serialzing data into Extensible Markup Language format.
	/// </summary>
	public static class XML
	{
		/// <summary>
		/// Converts a string into a valid XML attribute.
		/// </summary>
		public static string StringToField(string str)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append('"');

			for (int i = 0; i < str.Length; i++)
			{
				switch (str[i])
				{
					case '\"':
						// Each of these five characters is written as a decimal character
						// reference, so the value works inside either quote style.
						sb.Append("&#34;");
						break;
					case '\'':
						sb.Append("&#39;");
						break;
					case '&':
						sb.Append("&#38;");
						break;
					case '<':
						sb.Append("&#60;");
						break;
					case '>':
						sb.Append("&#62;");
						break;
					default:
						sb.Append(str[i]);
						break;
				}
			}

			sb.Append('"');

			return sb.ToString();
		}

		/// <summary>
		/// takes out escape sequences such as "&#[32];".
		/// </summary>
		/// <param name="field">The field to convert to a string.</param>
		public static string FieldToString(string field)
		{
			StringBuilder sb = new StringBuilder();
			// Holds the index of the '#' in the reference being read.
			int startEsc = 0; //start of escape sequence
			bool isHex = false;

			//0 = normal write.
			//1 include '&'.
			//2 getting decimal/hex value.
			int mode = 0;

			for (int i = 0; i < field.Length; i++)
			{
				switch (mode)
				{
					case 0:
						if (field[i] == '&')
						{
							// The '&' is held back until the next character shows whether a
							// character reference follows.
							mode = 1;
						}
						else
						{
							sb.Append(field[i]);
						}
						break;
					case 1:
						if (field[i] == '#')
						{
							startEsc = i;
							isHex = false;
							mode = 2;
						}
						else
						{
							// Not a character reference: the '&' is kept and this character is
							// read again as normal text.
							sb.Append('&');
							i--;
							mode = 0;
						}
						break;
					case 2:
						// Only an 'x' right after '#' marks hex, so &#x41; gives 'A'.
						if (field[i] == 'x' && i - startEsc == 1)
						{
							isHex = true;
						}
						else if (field[i] == ';')
						{
							if (isHex)
								sb.Append((char)int.Parse(field.Substring(startEsc + 2, i - startEsc - 2), System.Globalization.NumberStyles.HexNumber));
							else
								sb.Append((char)int.Parse(field.Substring(startEsc + 1, i - startEsc - 1)));

							mode = 0;
						}
						else if (i - startEsc > 6)
						{
							mode = 0;
						}

						break;
					default:
						break;
				}
			}

			// A '&' at the very end is kept as well.
			if (mode == 1)
				sb.Append('&');

			return sb.ToString();
		}
	}
}
