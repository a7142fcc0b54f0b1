/*
 * Base for loss nodes: tags them Loss, requires Premium, and gives each node Outputs and Targets
 * tensor inputs plus a Training link output.
 */
using Mice.Types;
using Mice.Utility.MachineLearning;

namespace Mice.Nodes.MachineLearning.DeepLearning.Losses
{
    abstract class NodeMLLoss : NodeML
    {
        public NodeMLLoss() : base()
        {
            NodeType = NodeTypes.MachineLearning;
            MLNodeType = MachineLearningType.Loss;
            AddLicenseFeature(Rennovia.Licensing.LicenseManager.LicenseFeature.Premium);
            NodeNamePrefix = "loss_";

            AddInput<Tensor>("Outputs");
            AddInput<Tensor>("Targets");
            AddOutput<TrainingLink>("Training");
        }

        public override void Evaluate() { SetAllOutputsReady(); }
    }
}
