using System.Collections.Generic;

namespace TeltaLix.Extensions
{
    public static class IEnumerableExtensions
    {
        /// <summary>
        /// Forces deferred work to run; items are discarded, and endless sequences never return.
        /// </summary>
        public static void Iterate<TSource>(this IEnumerable<TSource> source)
        {
            foreach (var item in source)
            {
                // Intentionally empty
                // Simply having this loop executes a lazily evaluated IEnumerable
            }
        }
    }
}
