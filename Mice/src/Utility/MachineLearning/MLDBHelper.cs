/*
 * Defines a DataType enum of 32- and 64-bit floats inside a class with no state.
 */
using System.Data.SQLite;

namespace Mice.Utility.MachineLearning
{
    class MLDBHelper
    {
        public MLDBHelper()
        {
           
        }

        public enum DataType
        {
            Float32,
            Float64
        }
    }
}
