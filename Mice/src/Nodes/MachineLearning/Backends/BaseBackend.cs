/*
 * Base for turning a directed graph of machine-learning nodes into lines of generated code. The
 * constructor rejects a graph that fails GraphIsValid with ModelNotReadyException, sorts the
 * remaining nodes into inputs, outputs, losses and trainers, and names the model from a shared
 * counter. Imports are gathered from every node and deduplicated, while construction and
 * connection lines are gathered in topological order from the input nodes; the model and trainer
 * sections are empty here for subclasses to override.
 */
using Mice.Utility.Exceptions;
using Mice.Utility.Maths;
using System.Collections.Generic;
using System.Linq;

namespace Mice.Nodes.MachineLearning.Backends
{
    abstract class BaseBackend
    {
        protected DirectedGraph<NodeML, bool> graph;
        protected string ModelVariableName;
        /// <summary>
        /// Static and shared by all backends: the first accepted graph becomes model_0 and the next
        /// model_1. A rejected graph throws before the increment, so it uses no number.
        /// </summary>
        protected static int GlobalModelCounter = 0;

        protected List<NodeMLData> inputs = new List<NodeMLData>();
        protected List<NodeML> outputs = new List<NodeML>();
        protected List<NodeML> losses = new List<NodeML>();
        protected List<NodeML> trainers = new List<NodeML>();

        protected string ModelNamePrefix = "model_";

        public BaseBackend(DirectedGraph<NodeML, bool> graph)
        {
            if(!GraphIsValid(graph))
            {
                throw new ModelNotReadyException();
            }

            this.graph = graph;
            FindInputsOutputsLossesTrainers();

            AssignID(GlobalModelCounter++);
        }

        /// <summary>
        /// Overwrites the model name, e.g. id 7 gives "model_7" with the default prefix; calling it
        /// again does not touch the shared counter.
        /// </summary>
        public void AssignID(int id)
        {
            ModelVariableName = ModelNamePrefix + id;
        }

        public string GetNamePrefix()
        {
            return ModelNamePrefix;
        }

        public virtual List<string> GenerateImport()
        {
            List<string> lines = new List<string>();

            foreach (NodeML node in graph.GetVertices())
            {
                lines.AddRange(node.GenerateImport());
            }

            // Several nodes returning the same import line yield it only once.
            lines = lines.Distinct().ToList();

            return lines;
        }
        public List<string> GenerateConstruction()
        {
            List<string> lines = new List<string>();

            // Topological order from a copy of the inputs puts each node's lines after those of
            // the nodes feeding it.
            foreach (NodeML node in graph.TopologicalOrder(new List<NodeML>(inputs)))
            {
                lines.AddRange(node.GenerateConstruction());
            }

            return lines;
        }
        public List<string> GenerateConnection()
        {
            List<string> lines = new List<string>();

            foreach (NodeML node in graph.TopologicalOrder(new List<NodeML>(inputs)))
            {
                lines.AddRange(node.GenerateConnection());
            }

            return lines;
        }
        public virtual List<string> GenerateModel()
        {
            return new List<string>();
        }
        public virtual List<string> GenerateTrainer()
        {
            return new List<string>();
        }

        /// <summary>
        /// Every Input node (cast to NodeMLData) is an input and every Trainer is a trainer. Each
        /// Loss feeding a trainer is a loss, and each non-Input node feeding such a loss is an
        /// output. E.g. data -&gt; dense -&gt; loss &lt;- labels, loss -&gt; trainer, with data and
        /// labels both Input nodes, gives inputs data and labels, loss loss and output dense.
        /// Nothing is deduplicated, so a loss feeding two trainers is listed twice, and a loss
        /// feeding no trainer is not listed.
        /// </summary>
        void FindInputsOutputsLossesTrainers()
        {
            List<NodeMLData> retInputs = new List<NodeMLData>();
            List<NodeML> retOutputs = new List<NodeML>();
            List<NodeML> retLosses = new List<NodeML>();
            List<NodeML> retTrainers = new List<NodeML>();

            foreach (NodeML node in graph.GetVertices())
            {
                // Data move / load
                if (node.MLNodeType == NodeML.MachineLearningType.Input)
                {
                    retInputs.Add((NodeMLData)node);
                }
                // Trainer
                else if (node.MLNodeType == NodeML.MachineLearningType.Trainer)
                {
                    retTrainers.Add(node);

                    foreach (NodeML input1 in graph.GetIncomingVertices(node))
                    {
                        if (input1.MLNodeType == NodeML.MachineLearningType.Loss)
                        {
                            retLosses.Add(input1);


                            foreach (NodeML input2 in graph.GetIncomingVertices(input1))
                            {
                                if (input2.MLNodeType != NodeML.MachineLearningType.Input)
                                {
                                    retOutputs.Add(input2);
                                }
                            }

                        }
                    }
                }
            }

            inputs = retInputs;
            outputs = retOutputs;
            losses = retLosses;
            trainers = retTrainers;
        }

        /// <summary>
        /// True only if every flag ends set: some Input node, some Loss whose first neighbour is a
        /// Trainer, and some Trainer fed only by Loss nodes. The scan stops and fails at the first
        /// Layer with no inputs, Loss without exactly two inputs, or Trainer fed by a non-Loss
        /// node. E.g. data -&gt; dense -&gt; loss &lt;- labels, loss -&gt; trainer passes.
        /// </summary>
        bool GraphIsValid(DirectedGraph<NodeML, bool> graph)
        {
            // A graph to be convertible to a ML model needs at least one of each:
            bool checkData = false;
            // Set by a Layer with inputs and also by a valid Loss, so it ends true whenever a Loss
            // is seen and no check failed.
            bool checkLayers = false;
            bool checkLosses = false;
            bool checkTrainers = false;
            bool checkTrainers2 = false;
            bool checkLosses2 = false;

            bool stopChecking = false;

            foreach (NodeML node in graph.GetVertices())
            {
                // Check all nodes if they're of the type "Data"
                if (node.MLNodeType == NodeML.MachineLearningType.Input)
                {
                    checkData = true;
                }
                // Find more than 0 layers
                else if (node.MLNodeType == NodeML.MachineLearningType.Layer)
                {
                    if(graph.GetIncomingVertices(node).Count > 0)
                    {
                        checkLayers = true;
                    }
                    else
                    {
                        checkLayers = false;
                        break;
                    }
                }
                else if (node.MLNodeType == NodeML.MachineLearningType.Loss)
                {
                    checkLosses = true;

                    // The Loss needs exactly two incoming nodes; one or three rejects the whole
                    // graph.
                    if (graph.GetIncomingVertices(node).Count == 2)
                    {
                        checkLayers = true;
                    }
                    else
                    {
                        checkLayers = false;
                        break;
                    }

                    List<NodeML> temp = graph.GetNeighbours(node);

                    // Only the first neighbour returned is tested, so a Trainer listed later does
                    // not count.
                    if(temp.Count >= 1)
                    {
                        if(temp.ElementAt(0).MLNodeType == NodeML.MachineLearningType.Trainer)
                        {
                            checkTrainers = true;
                        }
                    }
                }
                else if (node.MLNodeType == NodeML.MachineLearningType.Trainer)
                {
                    checkTrainers2 = true;

                    List<NodeML> temp = graph.GetIncomingVertices(node);

                    // A Trainer with no inputs leaves checkLosses2 as an earlier Trainer set it.
                    if(temp.Count >= 1)
                    {
                        checkLosses2 = true;

                        foreach(NodeML input in temp)
                        {
                            if(input.MLNodeType != NodeML.MachineLearningType.Loss)
                            {
                                checkLosses2 = false;

                                // Break for outer function
                                stopChecking = true;
                                break;
                            }
                        }
                    }
                }

                // Break for inner function
                if(stopChecking)
                {
                    break;
                }
            }

            // If all checks are satisfied
            if (checkData && checkLayers && checkLosses && checkTrainers && checkTrainers2 && checkLosses2)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Thrown by the constructor when GraphIsValid rejects the graph; it adds nothing to
        /// BaseException.
        /// </summary>
        public class ModelNotReadyException : BaseException { }
    }
}
