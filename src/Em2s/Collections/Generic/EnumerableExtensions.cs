using System;
using System.Collections.Generic;

namespace FendaVia.Em2s.Collections.Generic
{
    /// <summary>
    /// Extension methods on sequences.
    /// </summary>
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Runs <paramref name="action"/> on each item of <paramref name="source"/>, in order.
        /// </summary>
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            ValidationHelper.IsNotNull(source, nameof(source));
            ValidationHelper.IsNotNull(action, nameof(action));

            foreach (var item in source)
                action(item);
        }
    }
}
