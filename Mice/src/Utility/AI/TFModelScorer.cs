/*
 * Scores grayscale images with a TensorFlow model through ML.NET. The constructor loads the model
 * once to read the shapes of its input and output tensors. LoadModel then builds a pipeline sized
 * to that input: load, grayscale, resize, pixel extraction and scoring. It wraps the pipeline in a
 * prediction engine, which PredictDataUsingModel runs over each file in a folder, so the model
 * given to LoadModel has to match the input read in the constructor.
 */
using Mice.Types;
using Microsoft.ML;
using Microsoft.ML.Data;
using Microsoft.ML.Transforms;
using Microsoft.ML.Transforms.Image;
using System.IO;
using System.Linq;

namespace Mice.Utility.AI
{
    internal class TFModelScorer
    {
        private readonly string ModelLocation;
        readonly int InHeight;
        readonly int InWidth;
        readonly int InChannels;
        readonly int OutHeight;
        readonly int OutWidth;
        readonly int OutChannels;
        readonly MLContext mlContext;
        public const string InTensorName = "InputLayer";
        public const string OutTensorName = "Identity";
        public const float NSMean = 0f;
        public const bool NSchannelsLast = false;
        public const float NSscale = 0.0039f;

        public TFModelScorer(string ModelLocation)
        {
            this.ModelLocation = ModelLocation;

            mlContext = new MLContext();

            var TPModel = mlContext.Model.LoadTensorFlowModel(ModelLocation);
            var modelSchema = TPModel.GetModelSchema();
            // The first schema column is taken as the input tensor and the last as the output; the
            // casts throw unless both are vector types, and three dimensions are read from each in
            // height, width, channels order.
            VectorDataViewType inputType = (VectorDataViewType)modelSchema[0].Type;
            int outputId = modelSchema.Count - 1;
            VectorDataViewType outputType = (VectorDataViewType)modelSchema[outputId].Type;
            InHeight = inputType.Dimensions[0];
            InWidth = inputType.Dimensions[1];
            InChannels = inputType.Dimensions[2];
            OutHeight = outputType.Dimensions[0];
            OutWidth = outputType.Dimensions[1];
            OutChannels = outputType.Dimensions[2];
        }

        public PredictionEngine<ImageNetData, ImageNetPrediction> LoadModel(string DataFolder, string ModelLocation)
        {
            // Files in DataFolder are read as comma-separated text with a header row, the path
            // being the first column; this view only serves to fit the pipeline.
            IDataView data = mlContext.Data.CreateTextLoader<ImageNetData>(separatorChar: ',', hasHeader: true).Load(Directory.GetFiles(DataFolder));

            //Sequential transform pipeline
            var pipeline = mlContext.Transforms.LoadImages(outputColumnName: InTensorName, imageFolder: null, inputColumnName: nameof(ImageNetData.ImagePath))
                    .Append(mlContext.Transforms.ConvertToGrayscale(InTensorName, InTensorName)) //Image loaded has 3 bytes per pixel (RGB), but TF model only needs 1 byte for gray (R=G=B) 
                    .Append(mlContext.Transforms.ResizeImages(inputColumnName: InTensorName, outputColumnName: InTensorName, imageWidth: InWidth, imageHeight: InHeight, resizing: ImageResizingEstimator.ResizingKind.IsoCrop))
                    .Append(mlContext.Transforms.ExtractPixels(outputColumnName: InTensorName, colorsToExtract: ImagePixelExtractingEstimator.ColorBits.Red, scaleImage: NSscale))
                    .Append(mlContext.Model.LoadTensorFlowModel(ModelLocation).ScoreTensorFlowModel(outputColumnNames: new[] { OutTensorName }, inputColumnNames: new[] { InTensorName }, addBatchDimensionInput: false));

            var model = pipeline.Fit(data);

            return mlContext.Model.CreatePredictionEngine<ImageNetData, ImageNetPrediction>(model);
        }

        public void PredictDataUsingModel(string DataFolder, Image4DFloat result, PredictionEngine<ImageNetData, ImageNetPrediction> model)
        {
            foreach (var sample in ImageNetData.ReadFolder(DataFolder))
            {
                var data = model.Predict(sample);
                float[] probabilities = data.PredictedLabels;
                for (int k = 0; k < OutChannels; k++)
                {
                    // Picks channel k from the interleaved output: with three channels, k = 1
                    // selects indices 1, 4, 7 and so on.
                    probabilities.Where((value, index) => { return index % OutChannels == k; }).ToArray();
                }
            }
        }
    }
}
