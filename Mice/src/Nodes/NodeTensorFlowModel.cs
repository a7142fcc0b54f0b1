/*
 * Runs a pre-trained TensorFlow graph through ML.NET over 4D float images, a batch of slices at a
 * time. TFModelScorer loads the model and reads the input and output tensor shapes from the first
 * and last schema columns. InitialSetup asks for a model file, and UpdateIO then builds one image
 * input per model input channel and one output per output channel: a data table when the output is
 * a vector, an image otherwise. Evaluate checks that the ports and input sizes still match the
 * model, then walks every frame in batches of slices, interleaves the channels, calls Predict and
 * spreads the per-channel results into the outputs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using Mice.Types;
using Mice.Utility.Settings;
using Mice.Utility.UI;
using Microsoft.ML;
using Microsoft.ML.Data;
using Microsoft.ML.Transforms;
using Rennovia.Licensing;

namespace Mice.Nodes
{
    internal class NodeTensorFlowModel : Node
    {
        // Properties
        #region Node Name
        [DisplayName("Node Name")]
        [Category("Display")]
        [Browsable(true)]
        public string NodeName {
            get { return nodeName; }
            set {
                // Blank or whitespace-only names fall back to "TensorFlow", and the trimmed text
                // also becomes the node's Name.
                if (value.Trim().Length == 0) {
                    value = "TensorFlow";
                }
                nodeName = value.Trim();
                Name = NodeName; //Set the node properties name
                Redraw();
            }
        }
        private string nodeName = "TensorFlow";
        #endregion
        #region Node Description
        [DisplayName("Node Description")]
        [Category("Display")]
        [Browsable(true)]
        public string NodeDesc {
            get { return nodeDesc; }
            set {
                if (value.Trim().Length == 0) {
                    value = "";
                }
                nodeDesc = value.Trim();
                Description = NodeDesc; //Set the node properties name
                Redraw();
            }
        }
        private string nodeDesc = "";
        #endregion
        /// <summary>
        /// Hidden from the property grid and set through InitialSetup. Setting it only invalidates
        /// the node, because ports are rebuilt by UpdateIO, which runs only from InitialSetup.
        /// </summary>
        [DisplayName("Model File")]
        [Category("Model")]
        [Browsable(false)]
        [Description("Path to frozen graph .pb model.")]
        public PathString ModelPath {
            get { return modelPath; }
            set {
                modelPath = value;
                Invalidate();
            }
        }
        private PathString modelPath = (PathString)" ";

        /// <summary>
        /// Used as the leading dimension of the model's input and output tensor shapes, so each
        /// Predict call covers this many slices.
        /// </summary>
        [DisplayName("Batch Size")]
        [Category("Model")]
        [Browsable(true)]
        [Description("Number of batches for prediction.")]
        public int BatchSize {
            get { return batchSize; }
            set {
                batchSize = value;
                Invalidate();
            }
        }
        private int batchSize = 1;

        public NodeTensorFlowModel()
        {
            Name = "Frozen Graph";
            NodeVersion = "0.0.1";
            ToolTip = "Loads a frozen graph (.pb) of a TensorFlow pre-trained model.";
            References.Add("For a tutorial on how to create frozen graphs, see: https://articles.example/how-to-export-a-tensorflow-2-x-keras-model-to-a-frozen-and-optimized-graph");

            AddLicenseFeature(Rennovia.Licensing.LicenseManager.LicenseFeature.BASIC);
        }

        public override void InitialSetup()
        {
            // Open file dialog to select model file.
            if (Dialog.OpenFile(new string[] { "pb", "h5", "hdf5" }, out FileInfo filePath)) {
                ModelPath = (PathString)filePath.FullName;
            }

            // Cancelling the dialog keeps the current path, and the default single-space path
            // never exists, so setup throws unless a real file was chosen.
            if (!File.Exists((string)ModelPath)) {
                throw new Exception(" No file selected.");
            }

            UpdateIO();
        }
        private void UpdateIO()
        {
            // Ports are removed even when the file is missing, which leaves the node with no
            // inputs or outputs.
            RemoveAllIO();
            if (File.Exists((string)modelPath)) {
                var modelScorer = new TFModelScorer((string)modelPath, batchSize);
                // Input names carry the model size; for example, a 64x64 model with two channels
                // gives "Input 1 [64x64]" and "Input 2 [64x64]". ValidateIO and Evaluate rebuild
                // the same names to find these ports.
                string tag = " [" + modelScorer.InWidth + "x" + modelScorer.InHeight + "]";
                for (int i = 0; i < modelScorer.InChannels; i++) {
                    AddInput<Image4DFloat>("Input " + (i + 1) + tag);
                }
                for (int i = 0; i < modelScorer.OutChannels; i++) {
                    // A width or height of 1 marks vector output, which is written as table rows
                    // instead of an image.
                    if (modelScorer.OutWidth == 1 || modelScorer.OutHeight == 1) {
                        AddOutput<DataCollection>("Output " + (i + 1));
                    }
                    else {
                        AddOutput<Image4DFloat>("Output " + (i + 1));
                    }
                }
            }
        }

        /// <summary>
        /// Returns false when any expected port is missing, or when an "Output N+1" port exists,
        /// which shows the ports were built for a model with more output channels.
        /// </summary>
        private bool ValidateIO(TFModelScorer modelScorer)
        { 
            string tag = " [" + modelScorer.InWidth + "x" + modelScorer.InHeight + "]";
            for (int i = 0; i < modelScorer.InChannels; i++) {
                if (!Inputs.ContainsKey("Input " + (i + 1) + tag)) {
                    return false;
                }
            }
            for (int i = 0; i < modelScorer.OutChannels; i++) {
                if (!Outputs.ContainsKey("Output " + (i + 1))) {
                    return false;
                }
            }
            if (Outputs.ContainsKey("Output " + (modelScorer.OutChannels + 1))) {
                return false;
            }
            return true;
        }

        public override void Evaluate()
        {
            var modelScorer = new TFModelScorer((string)modelPath, BatchSize);
            var result = new DataCollection();
            if (!ValidateIO(modelScorer)) {
                throw new Exception("Selected model does not match inputs/outputs, please change model file or generate a new node.");
            }

            var inputs = new List<Image4DFloat>();
            var error = new StringBuilder();
            string key = " [" + modelScorer.InWidth + "x" + modelScorer.InHeight + "]";
            // Inputs are numbered from 1 to match the names made in UpdateIO, so the inputs list
            // ends up with exactly InChannels images.
            for (int i = 1; i <= modelScorer.InChannels; i++) {
                var image = Inputs["Input " + i + key].GetValue<Image4DFloat>();

                // Verify dimensions
                if (image.SizeX != modelScorer.InWidth || image.SizeY != modelScorer.InHeight) {
                    error.AppendLine("Wrong size of input " + i + " [X:" + image.SizeX + " Y:" + image.SizeY + "] should be [X:"
                        + modelScorer.InWidth + " Y:" + modelScorer.InHeight + "]");
                }

                inputs.Add(image);
            }

            // All size mismatches are collected first, so a single exception reports every wrong
            // input.
            if (error.Length > 0) {
                throw new Exception(error.ToString());
            }

            if (modelScorer.OutWidth == 1 || modelScorer.OutHeight == 1) {
                var columns = new List<string>();
                columns.Add("Time Step");
                columns.Add("Slice");
                // A vector output of length n gives n prediction columns after Time Step and
                // Slice; for example, a 1x10 output gives "Prediction 0" to "Prediction 9".
                for (int i = 0; i < Math.Max(modelScorer.OutWidth, modelScorer.OutHeight); i++) {
                    columns.Add("Prediction " + i);
                }

                result.NewDataTable("Predictions", columns);
            }

            // The output images are blank clones of the first input, resampled to the model's
            // output width and height with nearest-neighbour interpolation and keeping its slice
            // count. Each clone is named with a C1, C2 and so on suffix.
            var inAsm = NodeResampleMatrix.ResampleMatrix(inputs[0], modelScorer.OutWidth, modelScorer.OutHeight, inputs[0].SizeZ, Utility.ITK.ITKEnumHelper.ResampleInterpolatorType.NearestNeighbour);
            var outputs = new Image4DFloat[modelScorer.OutChannels];
            for (int i = 0; i < modelScorer.OutChannels; i++) {
                outputs[i] = inAsm.CloneEmpty(inAsm.Name + " C" + (i + 1));
            }

            int inLayerSize = inputs[0].SizeX * inputs[0].SizeY;
            int outLayerSize = outputs[0].SizeX * outputs[0].SizeY;

            // Clamped to the slice count, and written through the property, so the smaller value
            // persists on the node.
            if (BatchSize > inputs[0].SizeZ) {
                BatchSize = inputs[0].SizeZ;
            }

            int currentBatch = BatchSize;

            var data = new float[inLayerSize * BatchSize];
            var processData = new float[inLayerSize * inputs.Count * BatchSize];

            SetMaxProgressSteps((int)Math.Ceiling((double)inputs[0].SizeT * inputs[0].SizeZ / BatchSize));
            for (int t = 0; t < inputs[0].SizeT; t++) {
                for (int z = 0; z < inputs[0].SizeZ; z += BatchSize) {
                    ProgressStep();
                    // The last batch may be short: with 5 slices and a batch of 2, z runs 0, 2, 4,
                    // and the final batch holds 1 slice.
                    if (z + BatchSize > inputs[0].SizeZ) {
                        currentBatch = inputs[0].SizeZ - z;
                    }
                    else {
                        currentBatch = BatchSize;
                    }

                    // Set input values
                    int idIn = inputs[0].GetFirstIndexFrame(t) + inputs[0].GetFirstIndexSlice(z);
                    // The same flat offset of slice z in frame t is used to read from every input
                    // image.
                    for (int i = 0; i < inputs.Count; i++) {
                        Array.Copy(inputs[i].GetArray(), idIn, data, 0, inLayerSize * currentBatch);
                        for (int v = 0; v < data.Length; v++) {
                            // Interleaves the channels so that the channel is the fastest-changing
                            // index, matching the channel-last tensor shape. With two inputs,
                            // value v of input 0 goes to index 2v and value v of input 1 goes to
                            // index 2v+1.
                            processData[v * modelScorer.InChannels + i] = data[v];
                        }
                    }

                    // Predict as batch
                    var predictions = Predict(processData, modelScorer, BatchSize);

                    // Set output values
                    if (modelScorer.OutWidth == 1 || modelScorer.OutHeight == 1) { // 1D output
                        // Predict always receives the full BatchSize, and only the first
                        // currentBatch slices of each result are read here.
                        for (int b = 0; b < currentBatch; b++) {
                            for (int i = 0; i < modelScorer.OutChannels; i++) {
                                // One row is written per slice and channel: the frame, the
                                // absolute slice z + b, then that channel's outLayerSize values
                                // starting at offset b * outLayerSize.
                                var list = new List<string>() { t.ToString(), (z + b).ToString() };
                                for (int p = 0; p < outLayerSize; p++) {
                                    list.Add(predictions[i][b * outLayerSize + p].ToString());
                                }
                                result.AddRow(list);
                            }
                        }
                    }
                    else { // 2D output
                        var idOut = outputs[0].GetFirstIndexFrame(t) + outputs[0].GetFirstIndexSlice(z);
                        for (int i = 0; i < modelScorer.OutChannels; i++) {
                            // Each channel's predictions fill currentBatch consecutive slices of
                            // its output image, starting at slice z of frame t.
                            Array.Copy(predictions[i], 0, outputs[i].GetArray(), idOut, outLayerSize * currentBatch);
                        }
                    }
                }
            }
            // In vector mode, every output port receives the same shared table. Each slice added
            // one row per channel.
            for (int i = 0; i < modelScorer.OutChannels; i++) {
                if (modelScorer.OutWidth == 1 || modelScorer.OutHeight == 1) { // if 1D dataset has single layer
                    Outputs["Output " + (i + 1)].SetValue(result);
                }
                else {
                    Outputs["Output " + (i + 1)].SetValue(outputs[i]);
                }
            }

            SetAllOutputsReady();
        }

        /// <summary>
        /// Feed TF model with a continuous array of floats by batches.
        /// </summary>
        private List<float[]> Predict(float[] inputData, TFModelScorer modelScorer, int BatchSize)
        {
            TensorData inputTensor = new TensorData()
            {
                Data = inputData
            };

            // Every call builds a new data view, fits the scoring pipeline and creates a new
            // prediction engine, then predicts that same single tensor.
            var inputDataView = modelScorer.Context.Data.LoadFromEnumerable(new TensorData[] { inputTensor }, modelScorer.InSchema);

            var trainedModel = modelScorer.Pipeline.Fit(inputDataView);

            var predictionEngine = modelScorer.Context.Model.CreatePredictionEngine<TensorData, TensorData>(trainedModel, false, modelScorer.InSchema, modelScorer.OutSchema);

            float[] outputData = predictionEngine.Predict(inputTensor).Data;

            var outList = new List<float[]>();

            int outLayerSize = modelScorer.OutWidth * modelScorer.OutHeight * BatchSize;

            // One array is returned per output port, each sized OutWidth * OutHeight * BatchSize.
            // The flat result is channel-interleaved, so array i keeps the elements whose index
            // modulo OutChannels equals i; with three channels, channel 1 gets indices 1, 4, 7 and
            // so on.
            for (int i = 0; i < Outputs.Count; i++) {
                var output = new float[outLayerSize];

                // Generate array from predictions
                var imageData = outputData.Where((value, index) => index % modelScorer.OutChannels == i).ToArray();

                // Copy entries
                Array.Copy(imageData, 0, output, 0, imageData.Length);

                outList.Add(output);
            }

            return outList;
        }

        /// <summary>
        /// Loads a TensorFlow model and derives its tensor names, shapes and ML.NET schemas;
        /// Evaluate builds a new one on each run from the current path and batch size.
        /// </summary>
        internal class TFModelScorer
        {
            private string modelLocation;
            private int batchSize;

            public int InHeight { get; private set; }

            public int InWidth { get; private set; }
            public int InChannels { get; private set; }
            public string InTensorName { get; private set; }
            public int OutHeight { get; private set; }
            public int OutWidth { get; private set; }
            public int OutChannels { get; private set; }
            public string OutTensorName { get; private set; }

            public TensorFlowModel Model { get; private set; }
            public MLContext Context { get; private set; }
            public SchemaDefinition InSchema { get; private set; }
            public SchemaDefinition OutSchema { get; private set; }

            public TensorFlowEstimator Pipeline { get; private set; }

            public TFModelScorer(string filename, int batch)
            {
                modelLocation = filename;
                batchSize = batch;
                Context = new MLContext();
                Model = Context.Model.LoadTensorFlowModel(modelLocation);

                // The first schema column is taken as the model input and the last as its output,
                // and both must be vector types or the casts throw.
                var schema = Model.GetModelSchema();
                int lastIndex = schema.Count - 1;

                var inputType = (VectorDataViewType)schema[0].Type;
                var outputType = (VectorDataViewType)schema[lastIndex].Type;

                // Dimensions are read as height, width and channels, with any missing ones set to
                // 1. A shape of [64, 64, 3] gives 64x64 with 3 channels, while [10] gives height
                // 10, width 1 and one channel, which the node treats as vector output.
                InHeight = inputType.Dimensions[0];     // Height
                InWidth = inputType.Dimensions.Length > 1 ? inputType.Dimensions[1] : 1;          // Width
                InChannels = inputType.Dimensions.Length > 2 ? inputType.Dimensions[2] : 1;       // Channels

                InTensorName = schema[0].Name;

                OutHeight = outputType.Dimensions[0];   // Height
                OutWidth = outputType.Dimensions.Length > 1 ? outputType.Dimensions[1] : 1;       // Width
                OutChannels = outputType.Dimensions.Length > 2 ? outputType.Dimensions[2] : 1;    // Channels

                OutTensorName = schema[lastIndex].Name;

                // Input schema
                InSchema = SchemaDefinition.Create(typeof(TensorData), SchemaDefinition.Direction.Both);
                // The column shape puts the batch size first, then width, height and channels.
                // Renaming the column to the tensor name lets the pipeline find it under its input
                // column name.
                InSchema["Data"].ColumnType = new VectorDataViewType(NumberDataViewType.Single, batchSize, InWidth, InHeight, InChannels);
                InSchema["Data"].ColumnName = InTensorName;

                // Output schema
                OutSchema = SchemaDefinition.Create(typeof(TensorData), SchemaDefinition.Direction.Both);
                OutSchema["Data"].ColumnType = new VectorDataViewType(NumberDataViewType.Single, batchSize, OutWidth, OutHeight, OutChannels);
                OutSchema["Data"].ColumnName = OutTensorName;

                // The batch dimension is already part of the schema shapes, so the estimator is
                // told not to add one.
                Pipeline = Model.ScoreTensorFlowModel(
                    outputColumnNames: new[] { OutTensorName },
                    inputColumnNames: new[] { InTensorName },
                    addBatchDimensionInput: false);
            }

        }

        /// <summary>
        /// Holds the single vector column that both schemas map onto the input and output tensors.
        /// </summary>
        internal class TensorData
        {
            public float[] Data { get; set; }
        }
    }
}
