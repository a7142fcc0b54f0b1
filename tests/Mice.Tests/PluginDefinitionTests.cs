using System;
using System.Collections.Generic;
using System.Drawing;
using Mice.Nodes;
using Mice.Tests.Scripting;
using Mice.Types;
using Mice.Utility.Plugin;
using Xunit;

namespace Mice.Tests
{
	public class PluginDefinitionTests
	{
		// Built the way PluginDesginerControl.GenerateDefinition builds it from the designer.
		static PluginDefinition Designed()
		{
			return new PluginDefinition()
			{
				Name = "Scale <&> Mask",
				Description = "Scales an image inside a mask.",
				ID = Guid.NewGuid().ToString(),
				Version = "1.2",
				MenuPath = "Filters, Custom",
				ToolTip = "Multiplies the voxels by a factor.",
				Scripts = new Dictionary<string, string>
				{
					{ "main.py", "import helper\nOutputs.out = helper.scale(Inputs.img, Settings.factor)\n" },
					{ "helper.py", "def scale(img, f):\n    return img * f  # keeps ]]> and <tags>\n" }
				},
				Inputs = new List<PluginInputSetting>
				{
					new PluginInputSetting() { Name = "Image", VariableName = "img", VarType = PluginHelper.PluginIOTypeList.Image4DFloat },
					new PluginInputSetting() { Name = "Masks", VariableName = "masks", VarType = PluginHelper.PluginIOTypeList.Image4DBool, Multiple = true, Optional = true }
				},
				Outputs = new List<PluginOutputSetting>
				{
					new PluginOutputSetting() { Name = "Out", VariableName = "out", VarType = PluginHelper.PluginIOTypeList.Image4DFloat },
					new PluginOutputSetting() { Name = "Table", VariableName = "table", VarType = PluginHelper.PluginIOTypeList.DataTable }
				},
				Settings = new List<PluginParameterSetting>
				{
					new PluginParameterSetting() { Name = "Factor", VariableName = "factor", VarType = PluginHelper.PluginSettingsTypeList.Double, Category = "Scaling", Description = "Factor.", DefaultValue = "2.5" },
					new PluginParameterSetting() { Name = "Mode", VariableName = "mode", VarType = PluginHelper.PluginSettingsTypeList.StringList, Category = "Scaling", Description = "", DefaultValue = "linear, square" }
				},
				References = new List<PluginReferenceSetting> { new PluginReferenceSetting() { Reference = "A. Author, \"A paper\", 2020." } },
				Authors = new List<PluginAuthorSetting> { new PluginAuthorSetting() { Author = "B. Writer" } },
				BackgroundColor = Color.FromArgb(12, 34, 56),
				Language = PluginDefinition.PluginType.Python
			};
		}

		[Fact]
		public void SavedPluginIsLoadedBackWithItsPortsSettingsAndScripts()
		{
			using (new PythonRig())
			{
				PluginDefinition designed = Designed();
				PluginManager.SavePlugin(designed);
				PluginManager.LoadLibrary();
				PluginDefinition loaded = PluginManager.PluginLibrary[designed.ID];
				Assert.NotSame(designed, loaded);

				Assert.Equal(designed.Name, loaded.Name);
				Assert.Equal(designed.Description, loaded.Description);
				Assert.Equal(designed.Version, loaded.Version);
				Assert.Equal(designed.MenuPath, loaded.MenuPath);
				Assert.Equal(designed.ToolTip, loaded.ToolTip);
				Assert.Equal(designed.BackgroundColor.ToArgb(), loaded.BackgroundColor.ToArgb());
				Assert.Equal(PluginDefinition.PluginType.Python, loaded.Language);
				Assert.Equal(designed.Scripts, loaded.Scripts);
				Assert.Equal("A. Author, \"A paper\", 2020.", loaded.References[0].Reference);
				Assert.Equal("B. Writer", loaded.Authors[0].Author);

				Assert.Equal(2, loaded.Inputs.Count);
				Assert.Equal("Masks", loaded.Inputs[1].Name);
				Assert.Equal("masks", loaded.Inputs[1].VariableName);
				Assert.Equal(PluginHelper.PluginIOTypeList.Image4DBool, loaded.Inputs[1].VarType);
				Assert.True(loaded.Inputs[1].Multiple && loaded.Inputs[1].Optional);
				Assert.False(loaded.Inputs[0].Multiple || loaded.Inputs[0].Optional);
				Assert.Equal(PluginHelper.PluginIOTypeList.DataTable, loaded.Outputs[1].VarType);
				Assert.Equal("Scaling", loaded.Settings[0].Category);
				Assert.Equal("linear, square", loaded.Settings[1].DefaultValue);

				// The node a plugin menu entry adds gets the ports and settings of the definition.
				NodePlugin node = new NodePlugin();
				node.Setup(loaded);
				Assert.Equal("Scale <&> Mask", node.Name);
				Assert.Equal(designed.ID, node.GetSetting<string>("PluginID"));
				Assert.Equal(typeof(Image4DFloat), node.Inputs["Image"].ValueType);
				Assert.Equal(typeof(Image4DBool), node.Inputs["Masks"].ValueType);
				Assert.Equal(0, node.Inputs["Masks"].MinInputs);
				Assert.Equal(int.MaxValue, node.Inputs["Masks"].MaxInputs);
				Assert.Equal(typeof(DataCollection), node.Outputs["Table"].ValueType);
				Assert.Equal("2.5", node.GetSetting<PythonDouble>("Factor").ToString());
				StringList mode = node.GetSetting<StringList>("Mode");
				Assert.Equal("linear", mode.SelectedValue);
				Assert.Equal(new List<string> { "linear", "square" }, mode.Values);

				// Deleting removes the file, so a reload no longer finds the plugin.
				Assert.True(PluginManager.DeletePlugin(loaded));
				PluginManager.LoadLibrary();
				Assert.False(PluginManager.PluginLibrary.ContainsKey(designed.ID));
				Assert.False(PluginManager.DeletePlugin(loaded));
			}
		}
	}
}
