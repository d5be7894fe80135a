using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace FendaVia.Em2s.Threading
{
    /// <summary>
    /// Parallel extension methods on sequences.
    /// </summary>
    public static class ParallelEnumerableExtensions
    {
        /// <summary>
        /// Runs <paramref name="action"/> on each item in parallel and returns when all are done.
        /// The items are copied first, so the action may change the source collection. Exceptions
        /// thrown by the action propagate (in an <see cref="AggregateException"/>).
        /// </summary>
        public static void ForEach<T>(this IEnumerable<T> source, ParallelOptions options, Action<T> action)
        {
            ValidationHelper.IsNotNull(source, nameof(source));
            ValidationHelper.IsNotNull(options, nameof(options));
            ValidationHelper.IsNotNull(action, nameof(action));

            Parallel.ForEach(source.ToArray(), options, action);
        }
    }
}
