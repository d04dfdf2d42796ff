namespace Miko2.Util
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Contains functions that provide a pseudo-set arithmetic for lists.
    /// </summary>
    public static class SetMath
    {
        /// <summary>
        /// Returns the items of the first set that are not contained in the second set.
        /// </summary>
        /// <typeparam name="T">Type of the sets.</typeparam>
        /// <param name="A">The left-hand set.</param>
        /// <param name="B">The right-hand set.</param>
        /// <returns>A new list of the remaining items.</returns>
        public static List<T> Abjunction<T>(IEnumerable<T> A, IEnumerable<T> B)
        {
            // Keeps A's order and duplicates. B.Contains scans B linearly unless B is a set, so
            // the cost is |A| * |B|.
            List<T> result = new List<T>();

            foreach (T item in A)
            {
                if (!B.Contains(item))
                {
                    result.Add(item);
                }
            }

            return result;
        }

        /// <summary>
        /// Returns a set of items that are contained in any of the <see cref="IEnumerable{T}"/>s.
        /// </summary>
        /// <typeparam name="T">Type of the sets.</typeparam>
        /// <param name="input">The collection of <see cref="IEnumerable{T}"/>s.</param>
        /// <returns>The union of all input <see cref="IEnumerable{T}"/>.</returns>
        public static List<T> Union<T>(params IEnumerable<T>[] input)
        {
            // Duplicates collapse, and the output order is not defined.
            HashSet<T> result = new HashSet<T>();

            foreach (IEnumerable<T> ts in input)
            {
                foreach (T t in ts)
                {
                    result.Add(t);
                }
            }

            return result.ToList();
        }
    }
}
