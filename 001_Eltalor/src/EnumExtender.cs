using System;

namespace Eltalor
{
	/// <summary>
	/// Extension methods for testing values of enumerations.
	/// </summary>
	public static class EnumExtender
	{
		/// <summary>
		/// indicates if the value is contained in this instance.
		/// </summary>
		public static bool Contains<dataT>(this Enum en, dataT test)
		{
			return en.Contains((object)test);
		}
		public static bool Contains(this Enum en, object obj)
		{
			// Compares flag names from ToString, so combined flags match when they share any one
			// name; the test is by name, not by bit value.
			string[] tests = obj.ToString().Split(',');
			string[] names = en.ToString().Split(',');
			for (int i = 0; i < tests.Length; i++)
			{
				for (int j = 0; j < names.Length; j++)
				{
					if (tests[i].Trim() == names[j].Trim())
					{
						return true;
					}
				}
			}

			return false;
		}
	}
}
