using System;
using System.Collections.Generic;

namespace Mice.Utility.StringUtils;

/// <summary>
/// Class representing a filter used by string comparator
/// </summary>
internal class StringFilter
{
	/// <summary>
	/// Possible actions to be taken
	/// </summary>
	public enum StringFilterAction
	{
        /// <summary>
        /// Discard
        /// </summary>
        Discard = 0,
        /// <summary>
        /// Keep
        /// </summary>
        Keep = 1

    }

	/// <summary>
	/// Gets or sets the condition
	/// </summary>
	/// <value>The condition</value>
	public ComparatorCondition Condition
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
	/// Sets the match action.
	/// </summary>
	/// <value>The match action.</value>
	public StringFilterAction MatchAction
	{
		get;
		set;
	}

	/// <summary>
	/// Sets the default action.
	/// </summary>
	/// <value>The default action.</value>
	public StringFilterAction DefaultAction
	{
		get;
		set;
	}

	/// <summary>
	/// Gets the list of strings.
	/// </summary>
	/// <value>The string list.</value>
	public List<string> StringList
	{
		get;
		set;
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="StringFilter" /> class.
	/// </summary>
	public StringFilter()
	{
		// Defaults keep inputs containing any listed string and discard all others.
		this.Condition = ComparatorCondition.Contains;
		this.MatchAction = StringFilterAction.Keep;
		this.DefaultAction = StringFilterAction.Discard;
		this.StringList = new List<string>();
	}

	/// <summary>
	/// Splits the input by the separator, trims the parts and adds them to the string list
	/// </summary>
	/// <param name="separator">The separator</param>
	/// <param name="input">The input</param>
	public void AddSplitTrim(string separator, string input)
	{
		// Pieces left empty after trimming are dropped, since with Contains an empty string
		// would match every input.
		string[] separated = input.Split(new string[] { separator }, StringSplitOptions.RemoveEmptyEntries);
		for (int i = 0; i < separated.Length; i++)
		{
			separated[i] = separated[i].Trim();
		}
		this.StringList.AddRange(Array.FindAll(separated, s => s.Length > 0));
	}

	/// <summary>
	/// A function to compare the strings in the filter with an input string using a comparator condition
	/// </summary>
	/// <param name="input">The input</param>
	/// <returns> <c>true</c> if the comparison succeeds; otherwise the <c>result of default comparison (see <see
	/// cref="Mice.Utility.StringUtils.StringFilter"/>)</c> </returns>
	public bool Match(string input)
	{
		// The first matching string decides; list order matters only in that a match
		// short-circuits.
		foreach (string str in this.StringList)
		{
			if (StringComparator.Match(str, input, this.Condition, this.CaseSensitive))
			{
				return this.MatchAction == StringFilterAction.Keep;
			}
		}
		// An empty list always yields the default action.
		return this.DefaultAction == StringFilterAction.Keep;
	}

}
