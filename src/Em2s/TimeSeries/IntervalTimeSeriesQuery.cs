using System;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// A query for the samples in [StartTime, EndTime], bounds included.
    /// </summary>
    public sealed class IntervalTimeSeriesQuery
    {
        private readonly DateTime startTime;
        private readonly DateTime endTime;

        /// <summary>
        /// Initializes a new instance of the <see cref="IntervalTimeSeriesQuery"/> class.
        /// </summary>
        public IntervalTimeSeriesQuery(DateTime startTime, DateTime endTime)
        {
            ValidationHelper.IsLessOrEqualThan(startTime, endTime, nameof(startTime));

            this.startTime = startTime;
            this.endTime = endTime;
        }

        /// <summary>
        /// Gets the start of the interval.
        /// </summary>
        public DateTime StartTime
        {
            get { return startTime; }
        }

        /// <summary>
        /// Gets the end of the interval.
        /// </summary>
        public DateTime EndTime
        {
            get { return endTime; }
        }
    }
}
