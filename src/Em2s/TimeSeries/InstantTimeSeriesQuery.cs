using System;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// A query for the sample valid at one instant.
    /// </summary>
    public sealed class InstantTimeSeriesQuery
    {
        private readonly DateTime time;

        /// <summary>
        /// Initializes a new instance of the <see cref="InstantTimeSeriesQuery"/> class.
        /// </summary>
        public InstantTimeSeriesQuery(DateTime time)
        {
            this.time = time;
        }

        /// <summary>
        /// Gets the instant.
        /// </summary>
        public DateTime Time
        {
            get { return time; }
        }
    }
}
