/*
 * Enumerates string comparison modes: equality, containment, their negations, and regex matching.
 */
using System.Text.RegularExpressions;

namespace Mice.Utility.StringUtils
{
    internal enum ComparatorCondition
    {
        Equals,
        Contains,
        NotEqual,
        DoesNotContain,
        Regex
    }
}
