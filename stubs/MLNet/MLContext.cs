// Stand-in for ML.NET's context, catalogs, schema and data types: ONNX scoring hands on to ONNX Runtime's InferenceSession.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.ML.Data;
using Microsoft.ML.Transforms;
using Microsoft.ML.Transforms.Image;
using Microsoft.ML.Transforms.Onnx;

namespace Microsoft.ML
{
    public interface IDataView { }

    public interface ITransformer { }

    public interface IEstimator<out TTransformer> where TTransformer : ITransformer
    {
        TTransformer Fit(IDataView input);
    }

    public sealed class MLContext
    {
        public DataOperationsCatalog Data { get; } = new DataOperationsCatalog();
        public TransformsCatalog Transforms { get; } = new TransformsCatalog();
        public ModelOperationsCatalog Model { get; } = new ModelOperationsCatalog();
    }

    public sealed class DataOperationsCatalog
    {
        sealed class RowsView<TRow> : IDataView
        {
            public IEnumerable<TRow> Rows;
            public SchemaDefinition Schema;
        }

        public IDataView LoadFromEnumerable<TRow>(IEnumerable<TRow> data, SchemaDefinition schemaDefinition = null) where TRow : class
            => new RowsView<TRow> { Rows = data, Schema = schemaDefinition };

        public TextLoader CreateTextLoader<TInput>(char separatorChar = '\t', bool hasHeader = false)
            => throw TensorFlowModel.NotSupported("Text loading");
    }

    public sealed class TransformsCatalog
    {
        public OnnxScoringEstimator ApplyOnnxModel(string[] outputColumnNames, string[] inputColumnNames, string modelFile)
            => new OnnxScoringEstimator(outputColumnNames, inputColumnNames, modelFile);

        // Image transforms only feed TensorFlow models here, which are not supported.
        public IEstimator<ITransformer> LoadImages(string outputColumnName, string imageFolder, string inputColumnName = null)
            => throw TensorFlowModel.NotSupported("Image loading");

        public IEstimator<ITransformer> ConvertToGrayscale(string outputColumnName, string inputColumnName = null)
            => throw TensorFlowModel.NotSupported("Image conversion");

        public IEstimator<ITransformer> ResizeImages(string outputColumnName, int imageWidth, int imageHeight, string inputColumnName = null,
            ImageResizingEstimator.ResizingKind resizing = ImageResizingEstimator.ResizingKind.IsoCrop)
            => throw TensorFlowModel.NotSupported("Image resizing");

        public IEstimator<ITransformer> ExtractPixels(string outputColumnName, string inputColumnName = null,
            ImagePixelExtractingEstimator.ColorBits colorsToExtract = ImagePixelExtractingEstimator.ColorBits.Rgb, float scaleImage = 1f)
            => throw TensorFlowModel.NotSupported("Pixel extraction");
    }

    public static class EstimatorExtensions
    {
        public static IEstimator<ITransformer> Append(this IEstimator<ITransformer> start, IEstimator<ITransformer> estimator)
            => throw TensorFlowModel.NotSupported("Chaining image transforms");
    }

    public sealed class ModelOperationsCatalog
    {
        public TensorFlowModel LoadTensorFlowModel(string modelLocation) => throw TensorFlowModel.NotSupported("TensorFlow model '" + modelLocation + "'");

        public PredictionEngine<TSrc, TDst> CreatePredictionEngine<TSrc, TDst>(ITransformer transformer, bool ignoreMissingColumns = true,
            SchemaDefinition inputSchemaDefinition = null, SchemaDefinition outputSchemaDefinition = null)
            where TSrc : class where TDst : class, new()
        {
            if (!(transformer is OnnxTransformer onnx))
                throw new NotSupportedException("Only ONNX models can be scored here.");
            var inSchema = inputSchemaDefinition ?? SchemaDefinition.Create(typeof(TSrc));
            var outSchema = outputSchemaDefinition ?? SchemaDefinition.Create(typeof(TDst));
            return new PredictionEngine<TSrc, TDst>(src => onnx.Score<TSrc, TDst>(src, inSchema, outSchema));
        }
    }

    public sealed class PredictionEngine<TSrc, TDst> where TSrc : class where TDst : class, new()
    {
        readonly Func<TSrc, TDst> predict;
        internal PredictionEngine(Func<TSrc, TDst> predict) { this.predict = predict; }
        public TDst Predict(TSrc example) => predict(example);
    }

    public sealed class DataViewSchema
    {
        public struct Column
        {
            public string Name { get; set; }
            public DataViewType Type { get; set; }
        }

        readonly Column[] columns;
        internal DataViewSchema(Column[] columns) { this.columns = columns; }
        public int Count => columns.Length;
        public Column this[int index] => columns[index];
    }
}

namespace Microsoft.ML.Data
{
    public abstract class DataViewType { }

    public abstract class PrimitiveDataViewType : DataViewType { }

    public sealed class NumberDataViewType : PrimitiveDataViewType
    {
        NumberDataViewType() { }
        public static NumberDataViewType Single { get; } = new NumberDataViewType();
    }

    public sealed class VectorDataViewType : DataViewType
    {
        public VectorDataViewType(PrimitiveDataViewType itemType, params int[] dimensions) => Dimensions = dimensions;
        public int[] Dimensions { get; }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class LoadColumnAttribute : Attribute
    {
        public LoadColumnAttribute(int columnIndex) { }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class ColumnNameAttribute : Attribute
    {
        public ColumnNameAttribute(string name) { Name = name; }
        public string Name { get; }
    }

    public sealed class TextLoader
    {
        TextLoader() { }
        public IDataView Load(params string[] path) => throw TensorFlowModel.NotSupported("Text loading");
    }

    /// <summary>How the public fields and properties of a row class map to named columns.</summary>
    public sealed class SchemaDefinition : List<SchemaDefinition.Column>
    {
        [Flags]
        public enum Direction { Read = 1, Write = 2, Both = Read | Write }

        public sealed class Column
        {
            public string MemberName { get; set; }
            public string ColumnName { get; set; }
            public DataViewType ColumnType { get; set; }
        }

        public static SchemaDefinition Create(Type userType, Direction direction = Direction.Both)
        {
            var schema = new SchemaDefinition();
            var members = userType.GetFields(BindingFlags.Public | BindingFlags.Instance).Cast<MemberInfo>()
                .Concat(userType.GetProperties(BindingFlags.Public | BindingFlags.Instance));
            foreach (var m in members)
                schema.Add(new Column { MemberName = m.Name, ColumnName = m.GetCustomAttribute<ColumnNameAttribute>()?.Name ?? m.Name });
            return schema;
        }

        public Column this[string columnName] =>
            this.FirstOrDefault(c => c.ColumnName == columnName) ?? throw new ArgumentOutOfRangeException(nameof(columnName), "No column named '" + columnName + "'.");

        internal static object Get(object row, string member)
        {
            var t = row.GetType();
            return t.GetProperty(member)?.GetValue(row) ?? t.GetField(member)?.GetValue(row);
        }

        internal static void Set(object row, string member, object value)
        {
            var t = row.GetType();
            var p = t.GetProperty(member);
            if (p != null) p.SetValue(row, value);
            else t.GetField(member).SetValue(row, value);
        }
    }
}
