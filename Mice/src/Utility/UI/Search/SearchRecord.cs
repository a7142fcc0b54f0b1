/*
 * Holds one searchable entry, and at construction stores upper-cased copies of its name, class
 * name, description, node title and menu path. This lets SearchHelper.QueryAsync match
 * case-insensitively with Contains without converting every record on each query.
 */
namespace Mice.Utility.UI.Search;
/// <summary>
/// A class for a search record
/// </summary>
public class SearchRecord
{
	public string Name { get; set; }

	public string ClassName { get; set; }

	public string Description { get; set; }

	/// <summary>
	/// Setting Name later leaves NameUpper unchanged, so update both together or search will still
	/// match the old text.
	/// </summary>
	public string NameUpper { get; set; }

	public string ClassNameUpper { get; set; }

	public string DescriptionUpper { get; set; }

	public string MenuPath { get; set; }
	
	public string MenuPathUpper { get; set; }

	public string PluginID { get; set; }

	public string NodeTitle { get; set; }
	
	public string NodeTitleUpper { get; set; }

	public string NodeType { get; set; }

	/// <summary>
	/// QueryAsync sorts its hits by this count, highest first.
	/// </summary>
	public int Used { get; set; }

	public SearchRecord(string name, string nodeTitle, string className, string description, string pluginId, string nodeType, string menuPath)
	{
		this.Name = name;
		this.ClassName = className;
		this.Description = description;
		this.NameUpper = name.ToUpper();
		this.DescriptionUpper = description.ToUpper();
		this.ClassNameUpper = className.ToUpper();
		this.PluginID = pluginId;
		this.NodeTitle = nodeTitle;
		this.NodeTitleUpper = nodeTitle.ToUpper();
		this.NodeType = nodeType;
		this.MenuPath = menuPath;
		this.MenuPathUpper = menuPath.ToUpper();
	}

	public override string ToString()
	{
		return this.ClassName;
	}
}
