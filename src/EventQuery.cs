using System;
using System.Diagnostics.Contracts;

namespace FendaVia.Em2s.Events
{
    /// <summary>
    /// Provides criteria to apply when searching <see cref="Event"/>.
    /// </summary>
    public class EventQuery : EventQueryBase
    {
        #region Private fields

        private Int32? maxResults;
        private Int32 startResults;

        #endregion

        #region Public constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="EventQuery"/> class.
        /// </summary>
        public EventQuery()
        {
            IncludeOccurrences = true;
        }
        #endregion

        #region Public properties

        /// <summary>
        /// Gets or sets the maximum events to return.
        /// </summary>
        public Int32? MaxResults
        {
            get { return this.maxResults; }
            set
            {
                // Null means no limit; zero or a negative limit throws ArgumentException.
                ContractReboot.Requires<ArgumentException>(!value.HasValue || value.Value > 0, null);
                this.maxResults = value;
            }
        }

        /// <summary>
        /// Gets or sets the first event to return starting at zero.
        /// </summary>
        public Int32 StartResults
        {
            get { return this.startResults; }
            set
            {
                // Zero-based offset: 0 starts at the first event, and 20 with MaxResults 10 gives
                // the third page of ten.
                ValidationHelper.IsGreaterOrEqualThan(value, 0, null);
                this.startResults = value;
            }
        }

        /// <summary>
        /// Gets or sets the change log criteria.
        /// </summary>
        public EventChangeLogCriteria ChangeLogCriteria { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to include occurrences or not.
        /// </summary>
        /// <remarks>
        /// True by default.
        /// </remarks>
        public Boolean IncludeOccurrences { get; set; }
        #endregion
    }
}
