/*
 * Two-valued enum selecting Normal (default value 0) or Extended (value 1).
 */
namespace Mice.Utility.Application
{
    internal enum KetyModel
    {
        Normal,
        Extended
    }
}
