using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Mice.Utility.UI.Search;
/// <summary>
/// Helper class for search box functionality on main form
/// </summary>
internal static class SearchHelper
{
	/// <summary>
	/// Collection of search records
	/// </summary>
	public static List<SearchRecord> SearchRecords= new List<SearchRecord>();

	/// <summary>
	/// Clears all search records
	/// </summary>
	public static void Clear()
	{
		SearchRecords.Clear();
	}

	/// <summary>
	/// Adds a search record
	/// </summary>
	/// <param name="name"></param>
	/// <param name="className"></param>
	/// <param name="description"></param>
	/// <param name="menuPath"></param>
	public static void AddRecord(string name, string nodeTitle, string className, string description, string pluginId, string nodeType, string menuPath)
	{
		SearchRecords.Add(new SearchRecord(name, nodeTitle, className, description, pluginId, nodeType, menuPath));
	}

	/// <summary>
	/// Adds a search record
	/// </summary>
	/// <param name="record"></param>
	public static void AddRecord(SearchRecord record)
	{
		SearchRecords.Add(record);
	}
	
	/// <summary>
	/// Performs a search and retuns a collection of search results
	/// </summary>
	/// <param name="text">Search string</param>
	/// <param name="cancellation"></param>
	/// <returns>Collection of hits</returns>
	public static Task<ICollection> QueryAsync(string text, CancellationToken cancellation)
	{

		// Run the query on a thread-pool thread, but calculate property values on the main thread
		return System.Threading.Tasks.Task.Run<ICollection>(
		() =>
		{
			// Matching uses the upper-case copies prepared in SearchRecord, so the search is
			// case-insensitive under the current culture.
			string textUpper = text.ToUpper();
			// Empty text returns no hits instead of matching every record.
			if (textUpper.Length == 0) return new List<SearchRecord>();
			return SearchRecords
				.Where(e =>
				{
					// Checked once per record, so cancelling stops the filter part way and the
					// task ends cancelled.
					cancellation.ThrowIfCancellationRequested();
					// Description is not searched even though an upper-case copy exists.
					return e.NameUpper.Contains(textUpper) || e.ClassNameUpper.Contains(textUpper) || e.NodeTitleUpper.Contains(textUpper) || e.MenuPathUpper.Contains(textUpper);
				})
				.OrderByDescending(x => x.Used)
				.ThenBy(x => x.Name)
				.ToList();
		});
	}
}
