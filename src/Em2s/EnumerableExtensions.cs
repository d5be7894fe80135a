using System.Collections.ObjectModel;

namespace FendaVia.Em2s
{
    /// <summary>
    /// Provides extension methods on sequences and collections.
    /// </summary>
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Adds every item of <paramref name="items"/> to <paramref name="collection"/>.
        /// </summary>
        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            ValidationHelper.IsNotNull(collection, nameof(collection));
            ValidationHelper.IsNotNull(items, nameof(items));

            foreach (var item in items)
            {
                collection.Add(item);
            }
        }

        /// <summary>
        /// Returns whether the sequence is sorted in ascending (non-decreasing) order of the key.
        /// </summary>
        public static bool IsOrdered<T, TKey>(this IEnumerable<T> source, Func<T, TKey> keySelector)
        {
            ValidationHelper.IsNotNull(source, nameof(source));
            ValidationHelper.IsNotNull(keySelector, nameof(keySelector));

            var comparer = Comparer<TKey>.Default;
            var first = true;
            var previous = default(TKey);
            foreach (var item in source)
            {
                var key = keySelector(item);
                if (!first && comparer.Compare(previous, key) > 0)
                {
                    return false;
                }

                first = false;
                previous = key;
            }

            return true;
        }

        /// <summary>
        /// Sorts the sequence by the key, in ascending or descending order according to <paramref name="sortOrder"/>.
        /// </summary>
        public static IOrderedEnumerable<T> OrderBy<T, TKey>(this IEnumerable<T> source, Func<T, TKey> keySelector, SortOrder sortOrder)
        {
            return sortOrder == SortOrder.Descending ? Enumerable.OrderByDescending(source, keySelector) : Enumerable.OrderBy(source, keySelector);
        }

        /// <summary>
        /// Copies the items of the sequence into a new <see cref="ReadOnlyCollection{T}"/>.
        /// </summary>
        public static ReadOnlyCollection<T> ToReadOnlyCollection<T>(this IEnumerable<T> source)
        {
            ValidationHelper.IsNotNull(source, nameof(source));

            return new ReadOnlyCollection<T>(source.ToList());
        }

        /// <summary>
        /// Returns the weighted average of the values: the sum of value × weight divided by the sum of the weights.
        /// </summary>
        public static double WeightedAverage(this IEnumerable<IWeightedValue<double>> source)
        {
            ValidationHelper.IsNotNull(source, nameof(source));

            double sum = 0, weights = 0;
            foreach (var item in source)
            {
                sum += item.Value * item.Weight;
                weights += item.Weight;
            }

            return sum / weights;
        }
    }
}
