/*
 * Holds a public, initially empty list of long IDs.
 */
using System.Collections.Generic;

namespace Mice.Utility
{
    class IdList
    {
        public List<long> IDs = new List<long>();

        public IdList()
        {
        }
    }
}
