// Stand-in for the maker's collection helpers (PELMEDEX.Collections), which can't be had.
using System.Collections.Generic;
using System.Linq;

namespace PELMEDEX.Collections
{
    public static class CollectionUtilities
    {
        /// <summary>
        /// The items that are in exactly one of the two sequences, by the items' own equality: first
        /// those of the first sequence, then those of the second.
        /// </summary>
        public static IEnumerable<T> SymmetricDifference<T>(IEnumerable<T> first, IEnumerable<T> second)
        {
            var a = first.ToList();
            var b = second.ToList();
            return a.Where(item => !b.Contains(item)).Concat(b.Where(item => !a.Contains(item))).ToList();
        }
    }
}
