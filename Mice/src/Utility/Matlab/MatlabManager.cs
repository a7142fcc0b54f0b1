/*
 * Declares an empty class with only a parameterless constructor.
 */
namespace Mice.Utility.Matlab
{
    class MatlabManager
    {
        public MatlabManager()
        {
        }
    }
}
