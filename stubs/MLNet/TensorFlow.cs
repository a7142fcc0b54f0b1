// Stand-in for ML.NET's TensorFlow scoring and image transforms: TensorFlow is not available here, so loading a TensorFlow model reports that it is not supported.
using System;
using Microsoft.ML.Data;

namespace Microsoft.ML.Transforms
{
    public sealed class TensorFlowModel
    {
        TensorFlowModel() { }

        internal static NotSupportedException NotSupported(string what) =>
            new NotSupportedException(what + " is not supported: TensorFlow models and their image pipelines cannot run here (use an ONNX model).");

        public DataViewSchema GetModelSchema() => throw NotSupported("Model schema");

        public TensorFlowEstimator ScoreTensorFlowModel(string[] outputColumnNames, string[] inputColumnNames, bool addBatchDimensionInput = false)
            => throw NotSupported("Scoring");
    }

    public sealed class TensorFlowEstimator : IEstimator<ITransformer>
    {
        TensorFlowEstimator() { }
        public ITransformer Fit(IDataView input) => throw TensorFlowModel.NotSupported("Scoring");
    }
}

namespace Microsoft.ML.Transforms.Image
{
    public static class ImageResizingEstimator
    {
        public enum ResizingKind { Fill, IsoPad, IsoCrop }
    }

    public static class ImagePixelExtractingEstimator
    {
        [Flags]
        public enum ColorBits : byte { Alpha = 1, Red = 2, Green = 4, Blue = 8, Rgb = Red | Green | Blue }
    }
}
