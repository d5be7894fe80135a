using System.Collections.ObjectModel;

namespace FendaVia.Em2s
{
    /// <summary>
    /// Represents one page of results and the total number of matches.
    /// </summary>
    public class Page<T> : ReadOnlyCollection<T>
    {
        /// <summary>
        /// Initializes a new instance with the items of the page and the total number of matches.
        /// </summary>
        public Page(IEnumerable<T> items, int totalCount) : base(items?.ToList() ?? throw new ArgumentNullException(nameof(items)))
        {
            ValidationHelper.IsGreaterOrEqualThan(totalCount, 0, nameof(totalCount));

            this.TotalCount = totalCount;
        }

        /// <summary>
        /// Gets the total number of matches before paging.
        /// </summary>
        public int TotalCount { get; }
    }
}
