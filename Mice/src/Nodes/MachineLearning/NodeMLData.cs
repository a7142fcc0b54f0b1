/*
 * Base for data nodes whose outputs are defined by two serialized settings: a list of output names
 * and a map from name to a five-slot shape. Changing either setting rebuilds the outputs and
 * invalidates the node. Derived readers fill them through SetOutputNames and SetOutputShape, and
 * code generators read them back.
 */
using Mice.Types;
using Mice.Utility.Nodes;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Mice.Nodes.MachineLearning
{
    abstract class NodeMLData : NodeML
    {
        /// <summary>
        /// Shapes always hold five slots; NodeMLDBReader fills them as width, height, Z, T and C.
        /// </summary>
        protected const int NUM_DIMENSIONS = 5;

        /// <summary>
        /// Serialized name-to-shape map. Its setter also runs UpdateIOs, so storing a shape
        /// rebuilds the outputs too.
        /// </summary>
        [Browsable(false)]
        [ReadOnly(false)]
        public string OutputShape
        {
            get { return outputShape; }
            set { outputShape = value; UpdateIOs(); Invalidate(); }
        }
        /// <summary>
        /// Serialized list of output names; their order fixes the output indices used in generated
        /// variable names.
        /// </summary>
        [Browsable(false)]
        [ReadOnly(false)]
        public string OutputNames
        {
            get { return outputNames; }
            set { outputNames = value; UpdateIOs(); Invalidate(); }
        }

        private string outputShape = "";
        private string outputNames = "";

        public NodeMLData() : base()
        {
        }

        private void UpdateIOs()
        {
            List<string> outputNames = SettingString.ToSettings<List<string>>(OutputNames);
            // An empty list returns before RemoveOutputs, so existing outputs stay as they were.
            if (outputNames.Count == 0) { return; }
            // Outputs are removed and re-added in list order, so an output's index, and therefore
            // its variable name suffix, follows its position in OutputNames.
            RemoveOutputs();
            for (int i = 0; i < outputNames.Count; i++)
            {
                AddOutput<Tensor>(outputNames[i]);
            }
        }

        public int[] GetOutputShape(string name)
        {
            Dictionary<string, int[]> outputShapes = SettingString.ToSettings<Dictionary<string, int[]>>(OutputShape);
            // Throws KeyNotFoundException when no shape was stored for the name.
            return outputShapes[name];
        }
        protected void SetOutputShape(string name, int[] shape)
        {
            // Checked before the map is touched, so a wrong-length shape leaves OutputShape
            // unchanged.
            if (shape.Length != NUM_DIMENSIONS) { throw new Exception("Wrong number of dimensions provided."); }
            Dictionary<string, int[]> outputShapes = SettingString.ToSettings<Dictionary<string, int[]>>(OutputShape);
            // Assignment through the indexer overwrites any shape already stored for the name.
            outputShapes[name] = shape;
            OutputShape = SettingString.ToString(outputShapes);
        }

        public List<string> GetOutputNames()
        {
            return SettingString.ToSettings<List<string>>(OutputNames);
        }
        protected void SetOutputNames(List<string> names)
        {
            OutputNames = SettingString.ToString(names);
        }
    }
}
