using DevExpress.Utils;
using Mice.Nodes;
using Mice.Utility.Plugin;

namespace Mice.Utility.UI;
/// <summary>
/// A class for tooltip convenience
/// </summary>
internal static class ToolTipHelper
{
	/// <summary>
	/// Generate tooltip for a node definition
	/// </summary>
	/// <param name="def">Node definition</param>
	/// <returns>Createed tooltip</returns>
	public static SuperToolTip GenerateNodeToolTip(PluginDefinition def)
	{
		// DevExpress formatting tags such as br, b and size are written into the text and render
		// only when HTML text is enabled on the tooltip.
		SuperToolTip tooltip = new SuperToolTip();
		SuperToolTipSetupArgs args = new SuperToolTipSetupArgs();
		// Set a title.
		args.Title.Text = def.Name;

		// Create settings to customize the tooltip contents. 
		args.Contents.Text = def.ToolTip;

		// The reference section is left out when there are none, so no empty heading appears.
		if (def.References.Count > 0)
		{
			args.Contents.Text += "<br><br><b>Reference</b><br>";
			foreach (PluginReferenceSetting reference in def.References)
			{
				args.Contents.Text += "<size=-1>• " + reference.Reference + "</size><br>";
			}
		}

		if (def.Authors.Count > 0)
		{
			// Heading is singular for one author and plural otherwise.
			if (def.Authors.Count == 1)
			{
				args.Contents.Text += "<br><b>Author</b><br>";
			}
			else
			{
				args.Contents.Text += "<br><b>Authors</b><br>";
			}
			foreach (PluginAuthorSetting author in def.Authors)
			{
				args.Contents.Text += "<size=-1>" + author.Author + "</size><br>";
			}
		}

		// Specify whether the tooltip displays the footer's separator.
		args.ShowFooterSeparator = true;

		// Version is concatenated as is; a null version gives "Version " with nothing after it.
		args.Footer.Text = "Version " + def.Version;

		// Apply the settings, creating an appearance, specified for the associated element. 
		tooltip.Setup(args);
		return tooltip;
	}

	/// <summary>
	/// Generate tooltip for a node
	/// </summary>
	/// <param name="node">Node</param>
	/// <returns>Created tooltip</returns>
	public static SuperToolTip GenerateNodeToolTip(Node node)
	{
		// Same layout as the definition tooltip but built from a live node's own properties.
		SuperToolTip tooltip = new SuperToolTip();
		SuperToolTipSetupArgs args = new SuperToolTipSetupArgs();
		args.Title.Text = node.Name;
		// References and Authors are read directly and must not be null.
		args.Contents.Text = node.ToolTip;

		if (node.References.Count > 0)
		{
			args.Contents.Text += "<br><br><b>Reference</b><br>";
			foreach (string reference in node.References)
			{
				args.Contents.Text += "<size=-1>• " + reference + "</size><br>";
			}
		}

		if (node.Authors.Count > 0)
		{
			if (node.Authors.Count == 1)
			{
				args.Contents.Text += "<br><b>Author</b><br>";
			}
			else
			{
				args.Contents.Text += "<br><b>Authors</b><br>";
			}
			foreach (string author in node.Authors)
			{
				args.Contents.Text += "<size=-1>" + author + "</size><br>";
			}
		}

		args.ShowFooterSeparator = true;
		args.Footer.Text = "Version " + node.NodeVersion;
		tooltip.Setup(args);
		return tooltip;
	}

	/// <summary>
	/// Generate tooltip for a node using its custom tooltip text
	/// </summary>
	/// <param name="node">Node</param>
	/// <returns>Created tooltip</returns>
	public static SuperToolTip GenerateCustomNodeToolTip(Node node)
	{
		// Differs from GenerateNodeToolTip only in using CustomTooltip as body text.
		SuperToolTip tooltip = new SuperToolTip();
		SuperToolTipSetupArgs args = new SuperToolTipSetupArgs();
		args.Title.Text = node.Name;
		args.Contents.Text = node.CustomTooltip;

		if (node.References.Count > 0)
		{
			args.Contents.Text += "<br><br><b>Reference</b><br>";
			foreach (string reference in node.References)
			{
				args.Contents.Text += "<size=-1>• " + reference + "</size><br>";
			}
		}

		if (node.Authors.Count > 0)
		{
			if (node.Authors.Count == 1)
			{
				args.Contents.Text += "<br><b>Author</b><br>";
			}
			else
			{
				args.Contents.Text += "<br><b>Authors</b><br>";
			}
			foreach (string author in node.Authors)
			{
				args.Contents.Text += "<size=-1>" + author + "</size><br>";
			}
		}

		args.ShowFooterSeparator = true;
		args.Footer.Text = "Version " + node.NodeVersion;
		tooltip.Setup(args);
		return tooltip;
	}
}
