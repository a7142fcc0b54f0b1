/*
 * Runs a pre-trained ONNX model slice by slice over 4D float images. InitialSetup asks for a model
 * file and UpdateIO rebuilds the node's ports from the model's first input and output tensors: one
 * input per input channel, named with the expected width and height, and one output per output
 * channel. Evaluate reads the tensor shapes again through ONNXModelScorer, rejects the run if the
 * ports no longer match, interleaves the channels of each slice into one buffer, calls Predict,
 * and writes each output channel into an empty image resampled from the first input to the model's
 * output size. Predict builds an ML.NET prediction engine for each slice and splits the flat
 * result back into per-channel slices.
 */
using Microsoft.ML;
using Microsoft.ML.Data;
using Microsoft.ML.Transforms.Onnx;
using Microsoft.ML.OnnxRuntime;
using Mice.Types;
using System;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using Rennovia.Licensing;
using Mice.Utility.UI;
using Mice.Utility.ITK;

namespace Mice.Nodes
{
    class NodeONNXModel : Node
    {
        String nodeName = "ONNX";
        String nodeDesc = "";
        /// <summary>
        /// Holds a single space until a model file is chosen; UpdateIO adds no ports while it names
        /// no existing file.
        /// </summary>
        PathString modelPath = " ";

        public NodeONNXModel()
        {
            Name = "ONNX";
            NodeVersion = "0.0.1";
            ToolTip = "Loads a pre-trained ONNX model.";
            AddLicenseFeature(Rennovia.Licensing.LicenseManager.LicenseFeature.Deep);
        }

        /// <summary>
        /// Node Name display parameter.
        /// </summary>
        [DisplayName("Node Name")]
        [Category("Display")]
        [Browsable(true)]
        public String NodeName
        {
            get { return nodeName; }
            set
            {
                // Blank or whitespace-only input falls back to "ONNX"; the trimmed value also
                // becomes the displayed Name.
                if (value.Trim().Length == 0) { value = "ONNX"; }
                nodeName = value.Trim();
                Name = NodeName;
                Redraw();
            }
        }

        /// <summary>
        /// Node Description display parameter.
        /// </summary>
        [DisplayName("Node Description")]
        [Category("Display")]
        [Browsable(true)]
        public String NodeDesc
        {
            get { return nodeDesc; }
            set
            {
                // Blank input becomes an empty description; otherwise the trimmed text is shown as
                // Description.
                if (value.Trim().Length == 0) { value = ""; }
                nodeDesc = value.Trim();
                Description = NodeDesc;
                Redraw();
            }
        }

        /// <summary>
        /// Model file path for the .onnx model.
        /// </summary>
        [DisplayName("Model File")]
        [Category("Model")]
        [Browsable(false)]
        [Description("Path to .pb model")]
        public PathString ModelPath
        {
            get { return modelPath; }
            set
            {
                // Only invalidates; the ports are rebuilt by UpdateIO, which in this class only
                // InitialSetup calls.
                modelPath = value;
                Invalidate();
            }
        }

        public override void InitialSetup()
        {
            FileInfo user_selected_file;
            // If the dialog is cancelled ModelPath keeps its previous value, so the check below
            // fails only when that value is not an existing file either.
            if (Dialog.OpenFile(new string[] { "onnx" }, out user_selected_file))
            {
                ModelPath = user_selected_file.FullName;
            }
            if (!File.Exists(ModelPath))
            {
                throw new Exception(" No file selected.");
            }

            UpdateIO();
        }

        /// <summary>
        /// Updates the I/O of the node from the current input tensor shape.
        /// </summary>
        private void UpdateIO()
        {
            // Clears ports first so a model with fewer channels leaves no stale ports behind.
            RemoveAllIO();//Remove outputs and inputs from previous model

            if (File.Exists(modelPath))
            {
                ONNXModelScorer modelScorer = new ONNXModelScorer(modelPath);

                // The size suffix is part of the input names, so ValidateIO and Evaluate must
                // build the exact same string to find these ports; e.g. a model 256 wide and 128
                // high gives "Input 1 [256x128]".
                string dim = " [" + modelScorer.InWidth + "x" + modelScorer.InHeight + "]";

                for (int c = 0; c < modelScorer.InChannels; c++)
                {
                    AddInput<Image4DFloat>("Input " + (c + 1) + dim); 
                }

                for (int c = 0; c < modelScorer.OutChannels; c++)
                {
                    AddOutput<Image4DFloat>("Output " + (c + 1));
                }
            }
        }

        /// <summary>
        /// Make sure inputs and outputs on the node fit the model inputs and outputs
        /// </summary>
        private bool ValidateIO(ONNXModelScorer modelScorer)
        {
            // Checks that every expected input and output name exists and that no output exists
            // for one channel past OutChannels, which catches a model whose output count shrank.
            string dim = " [" + modelScorer.InWidth + "x" + modelScorer.InHeight + "]";
            for (int c = 0; c < modelScorer.InChannels; c++)
            {
                if (!Inputs.ContainsKey("Input " + (c + 1) + dim)) { return false; }
            }

            for (int c = 0; c < modelScorer.OutChannels; c++)
            {
                if (!Outputs.ContainsKey("Output " + (c + 1))) { return false; }
            }

            if (Outputs.ContainsKey("Output " + (modelScorer.OutChannels+1))) { return false; }

            return true;
        }

        public override void Evaluate()
        {
            // The model file is read again on each evaluation, so a model changed on disk after
            // setup is detected through ValidateIO.
            ONNXModelScorer modelScorer = new ONNXModelScorer(modelPath);

            if (!ValidateIO(modelScorer))
            {
                throw new Exception("Selected model does not match inputs/outputs, please change model file or generate a new node.");
            }
            List<Image4DFloat> inputImages = new List<Image4DFloat>();
            StringBuilder wrongSizeMessages = new StringBuilder();

            string dim = " [" + modelScorer.InWidth + "x" + modelScorer.InHeight + "]";

            for (int c = 1; c <= modelScorer.InChannels; c++)
            {
                Image4DFloat image = Inputs["Input " + c + dim].GetValue<Image4DFloat>();

                // Every input is checked before throwing so one message lists all wrong sizes;
                // only X and Y are compared with the model.
                if (image.SizeX != modelScorer.InWidth || image.SizeY != modelScorer.InHeight)
                {
                    wrongSizeMessages.AppendLine("Wrong size of input " + c + " [X:" + image.SizeX + " Y:" + image.SizeY + "] should be [X:" + modelScorer.InWidth + " Y:" + modelScorer.InHeight + "]");
                }
                inputImages.Add(image);
            }

            if (wrongSizeMessages.Length > 0)
            {
                throw new Exception(wrongSizeMessages.ToString());
            }
            // The first input, resampled with nearest neighbour to the model's output width and
            // height while keeping its slice count, gives the geometry for all output images.
            Image4DFloat outputReference = NodeResampleMatrix.ResampleMatrix(inputImages[0], modelScorer.OutWidth, modelScorer.OutHeight, inputImages[0].SizeZ, ITKEnumHelper.ResampleInterpolatorType.NearestNeighbour);

            Image4DFloat[] outputs = new Image4DFloat[modelScorer.OutChannels];

            for (int c = 0; c < modelScorer.OutChannels; c++)
            {
                outputs[c] = outputReference.CloneEmpty(outputReference.Name + " C" + (c + 1));
            }

            // Sizes of one XY slice; the input buffer holds one such slice per channel.
            int singleChannelInputDim = inputImages[0].SizeX * inputImages[0].SizeY;
            int singleChannelOutputDim = outputs[0].SizeX * outputs[0].SizeY;

            float[] inputDataChannel = new float[singleChannelInputDim];
            float[] inputData = new float[singleChannelInputDim * inputImages.Count];

            SetMaxProgressSteps(inputImages[0].SizeT * inputImages[0].SizeZ);

            for (int t = 0; t < inputImages[0].SizeT; t++)
            {
                for (int z = 0; z < inputImages[0].SizeZ; z++)
                {
                    ProgressStep();
                    // Offset of slice z in frame t within the flat voxel array; the same offset is
                    // used for every input channel, since all are read at the first input's
                    // indices.
                    int inputStartIndex = inputImages[0].GetFirstIndexFrame(t) + inputImages[0].GetFirstIndexSlice(z);

                    for (int c = 0; c < inputImages.Count; c++)
                    {
                        Array.Copy(inputImages[c].GetArray(), inputStartIndex, inputDataChannel, 0, singleChannelInputDim);
                        for (int i = 0; i < inputDataChannel.Length; i++)
                        {
                            // Channels are interleaved per pixel, channel last: with 3 channels,
                            // pixel i's values land at 3i, 3i+1 and 3i+2. The buffer is reused
                            // across slices and fully overwritten each time.
                            inputData[i * modelScorer.InChannels + c] = inputDataChannel[i];
                        }
                    }
                                   

                    var newValue = Predict(inputData, modelScorer); //each new value holds data of one output slice from all output channels
                    
                    // Output offsets are computed on the output image because its slice size may
                    // differ from the input's after resampling.
                    int outputStartIndex = outputs[0].GetFirstIndexFrame(t) + outputs[0].GetFirstIndexSlice(z);

                    for (int c = 0; c < modelScorer.OutChannels; c++)
                    {
                        Array.Copy(newValue[c], 0, outputs[c].GetArray(), outputStartIndex, singleChannelOutputDim);
                    }
                }
            }

            for (int c = 0; c < modelScorer.OutChannels; c++)
            {
                Outputs["Output " + (c + 1)].SetValue(outputs[c]);
            }

            SetAllOutputsReady();
        }

        /// <summary>
        /// Wraps the buffer as a one-row data view whose column carries the model's input tensor
        /// name, fits the ONNX pipeline to it, builds a prediction engine and runs it once; the
        /// engine is rebuilt on every call, so once per slice.
        /// </summary>
        private List<float[]> Predict(float[] inputData, ONNXModelScorer modelScorer)
        {
            TensorData tensorInputData = new TensorData() { Data = inputData };
            TensorData[] inputTensorData = new TensorData[] { tensorInputData };

            var inputDataView = modelScorer.Context.Data.LoadFromEnumerable(inputTensorData, modelScorer.InSchema);

            //Fit data to pipeline (it only explains to the pipeline the model and shape expected, no data)

            var networkModel = modelScorer.Pipeline.Fit(inputDataView);

            //Execute Neural network:

            var s = modelScorer.Context.Model.CreatePredictionEngine<TensorData, TensorData>(networkModel, false, modelScorer.InSchema, modelScorer.OutSchema);

            float[] predictionResult = s.Predict(tensorInputData).Data;

            List<float[]> slicesPerChannel = new List<float[]>();

            // The flat result is channel-last like the input; channel c takes every element whose
            // index modulo OutChannels equals c, e.g. with 2 channels indices 0, 2, 4 and so on go
            // to channel 0.
            int singleChannelSize = modelScorer.OutWidth * modelScorer.OutHeight;
            //separate output channels
            for(int c = 0; c < Outputs.Count; c++)
            {
                // Adding into a freshly zeroed array copies the channel values; if the result
                // holds fewer than OutWidth×OutHeight values per channel the rest stay zero.
                float[] sliceData = new float[singleChannelSize];
                float[] singleChannelData = predictionResult.Where((value, index) => index % modelScorer.OutChannels == c).ToArray();
                for(int i = 0; i < singleChannelData.Length; i++)
                {
                    sliceData[i] += singleChannelData[i];
                }
                slicesPerChannel.Add(sliceData);
            }
            return slicesPerChannel;
        }

        /// <summary>
        /// Class to contain the input and output schema for the model.
        /// </summary>
        internal class ONNXModelScorer
        {
            /// <summary>
            /// Path given to both the inference session and the ONNX transform.
            /// </summary>
            private string modelLocation;

            public int InHeight { get; private set; }
            public int InWidth { get; private set; }
            public int InChannels { get; private set; }
            public string InTensorName { get; private set; }
            public int OutHeight { get; private set; }
            public int OutWidth { get; private set; }
            public int OutChannels { get; private set; }
            public string OutTensorName { get; private set; }
            public MLContext Context { get; private set; }
            public SchemaDefinition InSchema { get; private set; }
            public SchemaDefinition OutSchema { get; private set; }
            public OnnxScoringEstimator Pipeline { get; private set; }

            public ONNXModelScorer(string filename)
            {
                modelLocation = filename;
                Context = new MLContext();

                // The session is used only to read tensor shapes and names and is disposed before
                // the ML.NET pipeline is set up.
                using (var session = new InferenceSession(modelLocation))
                {
                    var input = session.InputMetadata.First();
                    var output = session.OutputMetadata.First();

                    // Shapes are read as index 1 height, 2 width, 3 channels; index 0 is not read,
                    // and a missing width or channel dimension counts as 1, so a shape of [1, 64]
                    // reads as 64 high, 1 wide, 1 channel.
                    InHeight = input.Value.Dimensions[1];
                    InWidth = input.Value.Dimensions.Length > 2 ? input.Value.Dimensions[2] : 1;
                    InChannels = input.Value.Dimensions.Length > 3 ? input.Value.Dimensions[3] : 1;
                    InTensorName = input.Key;

                    OutHeight = output.Value.Dimensions[1];
                    OutWidth = output.Value.Dimensions.Length > 2 ? output.Value.Dimensions[2] : 1;
                    OutChannels = output.Value.Dimensions.Length > 3 ? output.Value.Dimensions[3] : 1;
                    OutTensorName = output.Key;
                }

                InSchema = SchemaDefinition.Create(typeof(TensorData), SchemaDefinition.Direction.Both);

                // The Data column becomes a float vector of width×height×channels elements renamed
                // to the model's input tensor name, which is how the ONNX transform finds its
                // input.
                InSchema["Data"].ColumnType = new VectorDataViewType(NumberDataViewType.Single, InWidth, InHeight, InChannels);
                InSchema["Data"].ColumnName = InTensorName;

                OutSchema = SchemaDefinition.Create(typeof(TensorData), SchemaDefinition.Direction.Both);

                // The same retyping for the output tensor lets the prediction engine read the
                // model's result back into TensorData.Data.
                OutSchema["Data"].ColumnType = new VectorDataViewType(NumberDataViewType.Single, OutWidth, OutHeight, OutChannels);
                OutSchema["Data"].ColumnName = OutTensorName;
                //Create simple pipeline from model
                Pipeline = Context.Transforms.ApplyOnnxModel(new string[] { OutTensorName }, new string[] { InTensorName }, modelLocation);
            }
        }


        // Class used to capture predictions.
        internal class TensorData
        {
            /// <summary>
            /// The only column in both schemas; each schema retypes and renames it for one tensor,
            /// so one class carries both the input and the output.
            /// </summary>
            public float[] Data { get; set; }
        }
    }
}
