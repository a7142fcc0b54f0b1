/*
 * Builds a placeholder node that is flagged as a load error and drawn dark red. It copies another
 * node's name, ports, position and description, taken either from a live Node or from an XML
 * element whose first child lists inputs and whose second lists outputs. Each SetupDummy overload
 * ends with Redraw so the copied ports are drawn. Evaluate always throws, so this node never
 * produces output.
 */
using System;
using System.Linq;
using DevExpress.XtraEditors.Repository;
using System.Drawing;

namespace Mice.Nodes
{
	/// <summary>
	/// Generated when a process has missing nodes.
	/// </summary>
	class NodeDummy : Node
	{
		/// <summary>
		/// LoadError is set in the constructor, so every instance carries the error flag before
		/// either SetupDummy overload runs.
		/// </summary>
		public NodeDummy() {
			AllowInMenu = false;
			LoadError = true;
			FillColor = System.Drawing.Color.DarkRed;
		}

		public void SetupDummy(Node node) {
			Name = node.Name;
			// The source node's NodeIO objects are handed to AddInput and AddOutput as they are,
			// keeping the same port names and order as the source's Inputs and Outputs.
			foreach (NodeIO iO in node.Inputs.Values) {
				AddInput(iO);
			}
			foreach (NodeIO iO in node.Outputs.Values) {
				AddOutput(iO);
			}
			// Only the position is copied; the bounding box's size stays whatever this node
			// already has.
			BoundingBox.X = node.BoundingBox.X;
			BoundingBox.Y = node.BoundingBox.Y;
			Description = node.Description;
			Redraw();
		}
		public void SetupDummy(System.Xml.XmlNode xmlNode) {
			// If the element has fewer than two children, XmlNodeList's indexer yields null and
			// reading ChildNodes throws NullReferenceException.
			System.Xml.XmlNodeList nInputs = xmlNode.ChildNodes[0].ChildNodes;
			System.Xml.XmlNodeList nOutputs = xmlNode.ChildNodes[1].ChildNodes;
			// Only the last dot-separated part of the type name is kept, e.g. "A.B.NodeX" gives
			// "NodeX".
			Name = xmlNode.Attributes["T"].Value.Split('.').Last();
			for (int i = 0; i < nInputs.Count; i++) {
				// Port elements without a "T" attribute are skipped entirely.
				if (nInputs[i].Attributes["T"] != null) {
					System.Type type = null;
					// The type name is looked up first in IoDictionary, then by full name in every
					// loaded assembly; if neither finds it, the port is still created with a null
					// type.
					if (Mice.Types.TypeDictionary.IoDictionary.ContainsKey(nInputs[i].Attributes["T"].Value)) {
						type = Mice.Types.TypeDictionary.IoDictionary[nInputs[i].Attributes["T"].Value];
					}
					if (type == null) {
						foreach (System.Reflection.Assembly asm in AppDomain.CurrentDomain.GetAssemblies()) {
							type = asm.GetType(nInputs[i].Attributes["T"].Value);
							if (type != null) {
								break;
							}
						}
					}
					// Parses "MI" and "MA" with int.Parse, which throws on missing or non-numeric
					// values; the final true marks an input, and the output loop passes false.
					NodeIO nio = new NodeIO(nInputs[i].Attributes["N"].Value, type, this, int.Parse(nInputs[i].Attributes["MI"].Value), int.Parse(nInputs[i].Attributes["MA"].Value), true);
					nio.ID = nInputs[i].Attributes["ID"].Value;
					AddInput(nio);
				}
			}
			for (int i = 0; i < nOutputs.Count; i++) {
				if (nOutputs[i].Attributes["T"] != null) {
					System.Type type = null;
					if (Mice.Types.TypeDictionary.IoDictionary.ContainsKey(nOutputs[i].Attributes["T"].Value)) {
						type = Mice.Types.TypeDictionary.IoDictionary[nOutputs[i].Attributes["T"].Value];
					}
					if (type == null) {
						foreach (System.Reflection.Assembly asm in AppDomain.CurrentDomain.GetAssemblies()) {
							type = asm.GetType(nOutputs[i].Attributes["T"].Value);
							if (type != null) {
								break;
							}
						}
					}
					NodeIO nio = new NodeIO(nOutputs[i].Attributes["N"].Value, type, this, int.Parse(nOutputs[i].Attributes["MI"].Value), int.Parse(nOutputs[i].Attributes["MA"].Value), false);
					nio.ID = nOutputs[i].Attributes["ID"].Value;
					AddOutput(nio);
				}
			}
			// The stored X and Y are passed negated to Offset.
			Offset(-int.Parse(xmlNode.Attributes["X"].Value), -int.Parse(xmlNode.Attributes["Y"].Value));
			Redraw();
		}
		/// <summary>
		/// Always throws, so a process containing a dummy fails when it reaches this node.
		/// </summary>
		public override void Evaluate() {
			throw new Exception("This is a dummy node that can't evaluate.");
		}

		[System.ComponentModel.DisplayName("Settings String"), System.ComponentModel.Category("Old Settings"), System.ComponentModel.Browsable(true)]
		public Mice.Types.AdvancedTextString Setting {
			get;
			set;
		}
	}
}
