// Stand-in for ML.NET's ONNX transformer: scoring runs the model with ONNX Runtime's InferenceSession.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.ML.Data;
using Microsoft.ML.OnnxRuntime;
using Microsoft.ML.OnnxRuntime.Tensors;

namespace Microsoft.ML.Transforms.Onnx
{
    public sealed class OnnxScoringEstimator : IEstimator<OnnxTransformer>
    {
        readonly string[] outputs, inputs;
        readonly string modelFile;
        InferenceSession session;

        internal OnnxScoringEstimator(string[] outputColumnNames, string[] inputColumnNames, string modelFile)
        {
            outputs = outputColumnNames;
            inputs = inputColumnNames;
            this.modelFile = modelFile;
        }

        /// <summary>Nothing is trained: the model is loaded once and shared by every transformer fitted from here.</summary>
        public OnnxTransformer Fit(IDataView input) => new OnnxTransformer(session ?? (session = new InferenceSession(modelFile)), outputs, inputs);
    }

    public sealed class OnnxTransformer : ITransformer
    {
        readonly InferenceSession session;
        readonly string[] outputs, inputs;

        internal OnnxTransformer(InferenceSession session, string[] outputs, string[] inputs)
        {
            this.session = session;
            this.outputs = outputs;
            this.inputs = inputs;
        }

        /// <summary>
        /// Feeds each input column (a float vector) to the model input of the same name, shaped as the model
        /// declares; a free dimension (such as the batch) takes what the vector's length leaves, further free ones 1.
        /// </summary>
        internal TDst Score<TSrc, TDst>(TSrc src, SchemaDefinition inSchema, SchemaDefinition outSchema) where TDst : new()
        {
            var feeds = new List<NamedOnnxValue>();
            foreach (string name in inputs)
            {
                var data = (float[])SchemaDefinition.Get(src, inSchema[name].MemberName);
                int[] dims = session.InputMetadata[name].Dimensions.ToArray();
                int known = dims.Where(d => d > 0).Aggregate(1, (a, b) => a * b);
                int free = Array.FindIndex(dims, d => d <= 0);
                for (int i = 0; i < dims.Length; i++)
                    if (dims[i] <= 0)
                        dims[i] = i == free ? data.Length / known : 1;
                feeds.Add(NamedOnnxValue.CreateFromTensor(name, new DenseTensor<float>(data, dims)));
            }
            var dst = new TDst();
            using (var results = session.Run(feeds, outputs))
                foreach (var r in results)
                    SchemaDefinition.Set(dst, outSchema[r.Name].MemberName, r.AsTensor<float>().ToArray());
            return dst;
        }
    }
}
