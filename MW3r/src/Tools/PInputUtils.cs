/*
 * Provides case-insensitive string tests and lenient number parsing, none of which throws on null
 * input. Comparisons lower-case each pair of characters with char.ToLower, which follows the
 * current culture.
 */
using System;

namespace MW3r.Tools
{
	/// <summary>
	/// Static string comparison and number parsing helpers
	/// </summary>

	public class PInputUtils
	{
		#region Constructors

		/// <summary>
		/// Not allowed to create instance
		/// </summary>

		private PInputUtils()
		{
		}

		#endregion // Constructors

		#region Strings

		/// <summary>
		/// Tries every start position with a character-by-character compare, and an empty findThis
		/// returns false. For lookIn "xAbc", findThis "ab" and ignoreCase true, start 1 matches
		/// both characters and returns true.
		/// </summary>
		public static bool ContainsString(string lookIn, string findThis, bool ignoreCase)
		{
			if (lookIn == null || findThis == null)
			{
				return(false);
			}

			int findLength = findThis.Length;
			int lastStart = lookIn.Length - findLength;

			if (findLength == 0 || lastStart < 0)
			{
				return(false);
			}

			for (int start = 0; start <= lastStart; start++)
			{
				int matched = 0;
				while (matched < findLength)
				{
					char inText = lookIn[start + matched];
					char inFind = findThis[matched];
					if (ignoreCase)
					{
						inText = char.ToLower(inText);
						inFind = char.ToLower(inFind);
					}
					if (inText != inFind)
					{
						break;
					}
					matched++;
				}

				if (matched == findLength)
				{
					return(true);
				}
			}

			return(false);
		}

		public static bool StartsWith(string s1, string s2)
		{
			int length1 = (s1 == null) ? 0 : s1.Length;
			int length2 = (s2 == null) ? 0 : s2.Length;

			// Null or empty on either side returns false, so an empty prefix never matches.
			if (length1 == 0 || length2 == 0 || length1 < length2)
			{
				return(false);
			}

			for (int i = 0; i < length2; i++)
			{
				if (char.ToLower(s1[i]) != char.ToLower(s2[i]))
				{
					return(false);
				}
			}

			return(true);
		}

		public static bool StringsAreEqual(string s1, string s2)
		{
			bool empty1 = string.IsNullOrEmpty(s1);
			bool empty2 = string.IsNullOrEmpty(s2);

			// Null and empty count as equal to each other, but never to a non-empty string.
			if (empty1 || empty2)
			{
				return(empty1 && empty2);
			}

			if (s1.Length != s2.Length)
			{
				return(false);
			}

			for (int i = 0; i < s1.Length; i++)
			{
				if (char.ToLower(s1[i]) != char.ToLower(s2[i]))
				{
					return(false);
				}
			}

			return(true);
		}

		/// <summary>
		/// Tests whether s1 appears in s2 starting at startIndex2, ignoring case; characters of s2
		/// after the match are not checked. For "ab", "xABc" and 1 it returns true; an index
		/// outside s2 counts as empty.
		/// </summary>
		public static bool StringsAreEqual(string s1, string s2, int startIndex2)
		{
			bool empty1 = string.IsNullOrEmpty(s1);
			bool empty2 = string.IsNullOrEmpty(s2) || startIndex2 < 0 || startIndex2 >= s2.Length;

			if (empty1 || empty2)
			{
				return(empty1 && empty2);
			}

			if (s1.Length > s2.Length - startIndex2)
			{
				return(false);
			}

			for (int i = 0; i < s1.Length; i++)
			{
				if (char.ToLower(s1[i]) != char.ToLower(s2[startIndex2 + i]))
				{
					return(false);
				}
			}

			return(true);
		}

		#endregion // Strings

		#region Numbers

		/// <summary>
		/// Reads only digits, the first '.' and '-', skipping everything else, and a '-' anywhere
		/// makes the result negative. For "-12.05" the whole part is 12 and the fraction 5 over 2
		/// digits adds 0.05, giving -12.05; "1a2.3.4" gives 12.34 because the second '.' is
		/// skipped.
		/// </summary>
		public static double TextToDouble(string text)
		{
			long wholePart = 0;
			long fractionPart = 0;
			int fractionDigits = 0;
			bool inFraction = false;
			int sign = 1;

			foreach (char ch in (text ?? string.Empty))
			{
				if (char.IsDigit(ch))
				{
					int digit = ch - '0';
					if (!inFraction)
					{
						wholePart = wholePart * 10 + digit;
					}
					else
					{
						fractionPart = fractionPart * 10 + digit;
						fractionDigits++;
					}
				}
				else if (ch == '.' && !inFraction)
				{
					inFraction = true;
				}
				else if (ch == '-')
				{
					sign = -1;
				}
			}

			double result = wholePart;
			if (fractionPart > 0)
			{
				result += fractionPart / Math.Pow(10, fractionDigits);
			}

			return(result * sign);
		}

		/// <summary>
		/// Stops at the first '.', so the fraction is truncated: "-7.9" gives -7, and a '-' after
		/// the '.' has no effect.
		/// </summary>
		public static int TextToInt(string text)
		{
			int value = 0;
			int sign = 1;

			foreach (char ch in (text ?? string.Empty))
			{
				if (char.IsDigit(ch))
				{
					value = value * 10 + (ch - '0');
				}
				else if (ch == '.')
				{
					break;
				}
				else if (ch == '-')
				{
					sign = -1;
				}
			}

			return(value * sign);
		}

		#endregion // Numbers
	}
}
