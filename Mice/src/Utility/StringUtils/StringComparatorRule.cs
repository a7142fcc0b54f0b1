namespace Mice.Utility.StringUtils
{
	/// <summary>
	/// Class representing a rule used by string comparator
	/// </summary>
	internal class StringComparatorRule
	{
		/// <summary>
		/// Gets or sets the condition
		/// </summary>
		/// <value>
		/// The condition
		/// </value>
		public ComparatorCondition Condition
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the pattern
		/// </summary>
		/// <value>
		/// The pattern
		/// </value>
		public string Pattern
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets a value indicating whether [case sensitive]. If so, comparison will be case sensitive
		/// </summary>
		/// <value>
		///   <c>true</c> if [case sensitive]; otherwise, <c>false</c>.
		/// </value>
		public bool CaseSensitive
		{
			get;
			set;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="StringComparatorRule"/> class
		/// </summary>
		/// <param name="condition">The condition</param>
		/// <param name="pattern">The pattern</param>
		/// <param name="caseSensitive">Case sensitivity</param>
		public StringComparatorRule(ComparatorCondition condition, string pattern, bool caseSensitive)
		{
			this.Condition = condition;
			this.Pattern = pattern;
			this.CaseSensitive = caseSensitive;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="StringComparatorRule"/> class
		/// </summary>
		/// <param name="condition">The condition</param>
		/// <param name="pattern">The pattern</param>
		/// <param name="caseSensitive">Case sensitivity</param>
		public StringComparatorRule(string condition, string pattern, bool caseSensitive)
		{
			// Invalid condition text throws from Parse inside this constructor.
			this.Condition = StringComparator.Parse(condition);
			this.Pattern = pattern;
			this.CaseSensitive = caseSensitive;
		}


		/// <summary>
		/// Initializes a new instance of the <see cref="StringComparatorRule"/> class
		/// </summary>
		/// <param name="condition">The condition</param>
		/// <param name="pattern">The pattern</param>
		/// <param name="caseSensitive">Case sensitivity</param>
		public StringComparatorRule(string condition, string pattern, string caseSensitive)
		{
			this.Condition = StringComparator.Parse(condition);
			this.Pattern = pattern;
			// Accepts only "true" or "false", ignoring case and surrounding whitespace; anything
			// else throws FormatException.
			this.CaseSensitive = bool.Parse(caseSensitive);
		}

		/// <summary>
		/// A function to compare the comparator rule to an input string using a comparator
		/// </summary>
		/// <param name="input">The input</param>
		/// <returns>True if the comparison succeeds</returns>
		public bool Match(string input)
		{
			// Pattern is the first argument, so the rule's pattern is searched for inside the
			// input.
			return StringComparator.Match(this.Pattern, input, this.Condition, this.CaseSensitive);
		}
	}
}
