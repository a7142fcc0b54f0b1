using System;
using System.Text.RegularExpressions;

namespace Mice.Utility.StringUtils
{
	/// <summary>
	/// Wrapper to compare two strings uniformly
	/// </summary>
	internal static class StringComparator
	{
		/// <summary>
		/// A function to compare two strings
		/// </summary>
		/// <param name="pattern"> string pattern to compare to </param>
		/// <param name="input"> string to check </param>
		/// <param name="condition"> comparator condition </param>
		/// <param name="caseSensitive"> <c>true</c> if name is case sensitive, otherwise <c>false</c> </param>
		/// <returns> result of comparison </returns>
		public static bool Match(string pattern, string input, ComparatorCondition condition, bool caseSensitive)
		{
			// Non-regex comparisons lower-case both sides with the invariant culture, so results
			// do not depend on the machine's locale.
			if (!caseSensitive)
			{
				string strInCompare = pattern.ToLowerInvariant();
				string otherInput = input.ToLowerInvariant();
				switch (condition)
				{
					case ComparatorCondition.Contains:
						// An empty pattern is contained in every input, so Contains is true and
						// DoesNotContain false.
						return otherInput.Contains(strInCompare);
					case ComparatorCondition.Equals:
						return otherInput.Equals(strInCompare);
					case ComparatorCondition.DoesNotContain:
						return !(otherInput.Contains(strInCompare));
					case ComparatorCondition.NotEqual:
						return !(otherInput.Equals(strInCompare));
					case ComparatorCondition.Regex:
					{
						// Uses the original strings; case folding comes from IgnoreCase, and an
						// invalid pattern throws ArgumentException.
						return Regex.IsMatch(input, pattern, RegexOptions.IgnoreCase);

					}

					default:
						// Only reached for a condition value with no case here.
						throw (new Exception("Unknown comparator condition."));
				}
			}
			else
			{
				switch (condition)
				{
					case ComparatorCondition.Contains:
						return input.Contains(pattern);
					case ComparatorCondition.Equals:
						return input.Equals(pattern);
					case ComparatorCondition.DoesNotContain:
						return !(input.Contains(pattern));
					case ComparatorCondition.NotEqual:
						return !(input.Equals(pattern));
					case ComparatorCondition.Regex:
					{
						// Regex patterns are not escaped, so characters such as "." keep their
						// regex meaning.
						return Regex.IsMatch(input, pattern);

					}

					default:
						throw (new Exception("Unknown comparator condition."));
				}
			}
		}

		/// <summary>
		/// Case sensitive A function to compare two strings
		/// </summary>
		/// <param name="pattern"> string pattern to compare to </param>
		/// <param name="input"> string to check </param>
		/// <param name="condition"> comparator condition </param>
		/// <returns> result of comparison </returns>
		public static bool Match(string pattern, string input, ComparatorCondition condition)
		{
			// Case-sensitive by default.
			return Match(pattern, input, condition, true);
		}

		/// <summary>
		/// Converts string to comparator condition
		/// </summary>
		/// <param name="input"> string to convert </param>
		/// <returns> string converted to comparator condition </returns>
		public static ComparatorCondition Parse(string input)
		{
			// Parsing is keyword based: "Does not contain" gives DoesNotContain and "Not equal"
			// gives NotEqual.
			string lowInput = input.ToLower();
			// "not" is checked first, so any text containing it can never produce Equals, Contains
			// or Regex.
			if (lowInput.Contains("not"))
			{
				if (lowInput.Contains("equal"))
				{
					return ComparatorCondition.NotEqual;
				}
				if (lowInput.Contains("contain"))
				{
					return ComparatorCondition.DoesNotContain;
				}
			}
			else
			{
				// "equal" wins over "contain" when both words are present.
				if (lowInput.Contains("equal"))
				{
					return ComparatorCondition.Equals;
				}
				if (lowInput.Contains("contain"))
				{
					return ComparatorCondition.Contains;
				}
				// Regex is reached only without "not", "equal" or "contain" in the text.
				if(lowInput.Contains("reg"))
				{
					return ComparatorCondition.Regex;
				}
			}
			// Unrecognised text throws here, so rules built from strings fail at construction
			// rather than when matching.
			throw (new Exception("Could not parse comparator condition '" + lowInput + "'"));
		}
	}
}
