/*
 * Groups three enums that name an activation function, a backend and a padding mode; the class has
 * only an empty constructor and holds no state.
 */
namespace Mice.Utility.MachineLearning
{
    class MLHelper
    {
        public MLHelper()
        {
           
        }

        public enum Activation
        {
            Linear,
            ReLU,
            Sigmoid,
            Tanh
        }

        public enum Backend
        {
            Keras
        }

        public enum Padding
        {
            Valid,
            Same
        }
    }
}
