using System;
using System.Collections.Generic;
using System.Text;

namespace Eltalor.Data
{
	/// <summary>
	/// Methods for serialzing data into a Comma Separated Values format.
	/// </summary>
	public static class CSV
	{
		/// <summary>
		/// Any one of these characters makes StringToField quote the field; this covers separators,
		/// quotes and leading characters that spreadsheets may treat as formulas.
		/// </summary>
		private static char[] csvInvalidChars = new char[] { ',', ' ', '\r', '\n', '\t', '"', '\'', '@', '<', '>', '-', '+', '=', '!' };

		/// <summary>
		/// Convert a string to a CSV field.
		/// </summary>
		public static string StringToField(string value)
		{
			List<char> output = new List<char>();

			// An empty value becomes "" so that it is still a real field.
			if (value == "")
				return "\"\"";

			if (value.ContainsASCII(csvInvalidChars))
			{
				output.Add('"');
				for (int i = 0; i < value.Length; i++)
				{
					// A quote inside a quoted field is doubled, so a"b becomes "a""b".
					if (value[i] == '"')
						output.Add('"');
					output.Add(value[i]);
				}
				output.Add('"');
				return new string(output.ToArray());
			}
			else
			{
				return value;
			}
		}

		/// <summary>
		/// Creates a CSV formatted line of the provided data.
		/// </summary>
		public static string CreateRow(string[] data)
		{
			StringBuilder sb = new StringBuilder();

			for (int i = 0; i < data.Length - 1; i++)
			{
				sb.Append(StringToField(data[i]) + ",");
			}
			if (data.Length > 0)
				sb.Append(StringToField(data[data.Length - 1]));

			return sb.ToString();
		}

		/// <summary>
		/// takes out escape sequences and removes unnecessary (ify) escaping from a csv field.
		/// </summary>
		public static string FieldToString(string value)
		{
			// The trimmed copy is used only for the quote check; unquoted input comes back
			// untrimmed.
			string s = value.Trim();

			if (value.ContainsASCII(csvInvalidChars))
			{
				if (s.Length > 1 && s[0] == '"' && s[s.Length - 1] == '"')
				{
					// Drops the outer quotes and halves doubled quotes, so "a""b" gives a"b.
					return s.Substring(1, s.Length - 2).Replace("\"\"", "\"");
				}
				throw new Exception("Invalid CSV formatted string.");
			}
			else
			{
				return value;
			}
		}
	}
}
