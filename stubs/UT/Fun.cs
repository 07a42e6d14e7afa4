// Stand-in for the outside helper library UT: the one helper the library calls.
using System.Collections.Generic;
using System.Linq;

namespace UT
{
    public static class Fun
    {
        /// <summary>Copies the items into a new array.</summary>
        public static T[] ToArr<T>(IEnumerable<T> items)
        {
            return items.ToArray();
        }
    }
}
