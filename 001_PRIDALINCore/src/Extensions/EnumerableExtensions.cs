namespace PRIDALIN.Core.Extensions {
    using Sorting;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Extension-method entry points to the sorting helpers.
    /// </summary>
    public static class EnumerableExtensions { 
#pragma warning disable 1573
        /// <summary>
        /// Topologically DeepFirst sorts a collection in which the source nodes are defined by the <paramref name="selector"/> function and the edges of the graph are defined by the <paramref name="edges"/> function.
        /// </summary>
        /// <typeparam name="TSource">The type of <paramref name="source"/>s edges.</typeparam>
        /// <typeparam name="TKey">The type of the keys returned by <paramref name="selector"/> and the items returned by <paramref name="edges"/>.</typeparam>
        /// <param name="source">A sequence of nodes to sort.</param>
        /// <param name="selector">A function to extract a key value which references a unique node of the graph.</param>
        /// <param name="edges">A function which defines the edges of the graph. Returns the list of connected keys or null if there are no edges for the given key.</param>
        /// <returns>Returns an <see cref="IEnumerable{T}" /> whose elements are topologically sorted according to the specified key selector function.</returns>
        public static IEnumerable<TSource> TopologicalSortDeepFirst<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> selector,
                                                                                    Func<TSource, IEnumerable<TKey>> edges) where TSource: class {
            // Ordering, cycle handling and unknown keys all behave as TopologicalSort.DeepFirst
            // does. This only adds the extension-method form and the requirement that TSource is a
            // reference type.
            return TopologicalSort.DeepFirst(source, selector, edges);
        }
#pragma warning restore 1573
    }
}
