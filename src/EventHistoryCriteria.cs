using System.Diagnostics.Contracts;

namespace FendaVia.Em2s.Events
{
    /// <summary>
    /// Represents a criteria for event history query ordered by DateTime.
    /// </summary>
    public sealed class EventHistoryCriteria
    {
        /// <summary>
        /// Zero-based offset into results ordered by DateTime; defaults to 0.
        /// </summary>
        private int startResults;
        private int? maxResults;

        /// <summary>
        /// Initializes a new instance of <see cref="EventHistoryCriteria"/>.
        /// </summary>
        public EventHistoryCriteria()
        {
        }

        /// <summary>
        /// Gets or sets the starting index of the query result limitation.
        /// </summary>
        /// <exception cref="System.ArgumentException"><paramref name="value"/> is less than 0.</exception>
        public int StartResults
        {
            get
            {
                return startResults;
            }
            set
            {
                ValidationHelper.IsGreaterOrEqualThan(value, 0);

                startResults = value;
            }
        }

        /// <summary>
        /// Gets or sets the maximum number of results to return for limitation.
        /// Null is used to return all events from specified index.
        /// </summary>
        /// <exception cref="System.ArgumentException"><paramref name="value"/> is less than 1.</exception>
        public int? MaxResults
        {
            get
            {
                return maxResults;
            }
            set
            {
                // Null means no limit; zero or a negative count throws.
                ContractReboot.Requires<System.ArgumentException>(!value.HasValue || value.Value >= 1);

                maxResults = value;
            }
        }
    }
}
