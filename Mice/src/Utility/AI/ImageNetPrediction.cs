/*
 * Output row that receives the model's Identity tensor as one flat float array.
 */
using Microsoft.ML.Data;

namespace Mice.Utility.AI
{
    internal class ImageNetPrediction
    {
        [ColumnName("Identity")] public float[] PredictedLabels;
    }
}
