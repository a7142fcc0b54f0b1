/*
 * Has no inputs. Each evaluation outputs a newly generated GUID in the default "D" format of 32
 * hex digits grouped by hyphens.
 */
using System;
using Mice.Utility.Dicom;

namespace Mice.Nodes
{
    class NodeGenerateGuid : Node
    {

        public NodeGenerateGuid()
        {
            Name = "GUID";
            NodeVersion = "1.0";
            Description = "GUID";

            NodeType = NodeTypes.Value;

            this.AddOutput<string>("Value");
        }

        public override void Evaluate()
        {
            Outputs["Value"].SetValue(System.Guid.NewGuid().ToString());
            this.SetAllOutputsReady();
        }
    }
}
