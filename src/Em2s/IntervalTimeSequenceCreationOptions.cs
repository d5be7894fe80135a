namespace FendaVia.Em2s
{
    /// <summary>
    /// Options for <see cref="IntervalTimeHelper.CreateSequence"/>.
    /// </summary>
    public sealed class IntervalTimeSequenceCreationOptions
    {
        /// <summary>
        /// Initializes a new instance for the span [<paramref name="startTime"/>, <paramref name="endTime"/>]
        /// cut into intervals of <paramref name="period"/>.
        /// </summary>
        public IntervalTimeSequenceCreationOptions(DateTime startTime, DateTime endTime, TimeSpan period)
        {
            ValidationHelper.IsLessOrEqualThan(startTime, endTime, nameof(startTime));
            ValidationHelper.IsGreaterThan(period, TimeSpan.Zero, nameof(period));

            this.StartTime = startTime;
            this.EndTime = endTime;
            this.Period = period;
        }

        /// <summary>
        /// Gets the start of the span.
        /// </summary>
        public DateTime StartTime { get; }

        /// <summary>
        /// Gets the end of the span.
        /// </summary>
        public DateTime EndTime { get; }

        /// <summary>
        /// Gets the length of each interval.
        /// </summary>
        public TimeSpan Period { get; }

        /// <summary>
        /// Gets or sets whether the period-aligned interval that straddles <see cref="StartTime"/> is included.
        /// </summary>
        public bool IncludeStartIntervalOverlapped { get; set; }
    }
}
