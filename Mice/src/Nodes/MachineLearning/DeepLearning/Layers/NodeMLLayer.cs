/*
 * Base for layer nodes: tags them as Layer, sets the layer_ prefix, and marks every output ready
 * on evaluation.
 */
using Mice.Types;

namespace Mice.Nodes.MachineLearning.DeepLearning.Layers
{
    abstract class NodeMLLayer : NodeML
    {
        public NodeMLLayer() : base()
        {
            MLNodeType = MachineLearningType.Layer;
            NodeNamePrefix = "layer_";
        }
        public override void Evaluate() { SetAllOutputsReady(); }
    }
}
