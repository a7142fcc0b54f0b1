/*
 * Has no inputs. On every evaluation it outputs the UID string that DicomHelper.GetUID returns.
 */
using Mice.Utility.Dicom;

namespace Mice.Nodes
{
    class NodeGenerateDicomUid : Node
    {

        public NodeGenerateDicomUid()
        {
            Name = "DICOM UID";
            NodeVersion = "1.0";
            Description = "DICOM UID";

            NodeType = NodeTypes.Value;

            this.AddOutput<string>("Value");
        }

        public override void Evaluate()
        {
            Outputs["Value"].SetValue(DicomHelper.GetUID());
            this.SetAllOutputsReady();
        }
    }
}
