namespace FendaVia.Em2s
{
    /// <summary>
    /// Provides helpers on time intervals.
    /// </summary>
    public static class IntervalTimeHelper
    {
        /// <summary>
        /// Returns the consecutive UTC intervals of length Period, aligned on multiples of Period
        /// (counted from <see cref="DateTime.MinValue"/>, so a day aligns on midnight), that end at
        /// or before EndTime. The first starts at the first aligned time at or after StartTime,
        /// or at the aligned time at or before it when IncludeStartIntervalOverlapped is set.
        /// </summary>
        public static IEnumerable<FiniteIntervalTime> CreateSequence(IntervalTimeSequenceCreationOptions options)
        {
            ValidationHelper.IsNotNull(options, nameof(options));

            long period = options.Period.Ticks;
            long start = options.StartTime.Ticks;
            long remainder = start % period;
            if (remainder != 0)
            {
                start += options.IncludeStartIntervalOverlapped ? -remainder : period - remainder;
            }

            return Sequence(start, options.EndTime.Ticks, period);
        }

        private static IEnumerable<FiniteIntervalTime> Sequence(long start, long end, long period)
        {
            for (long time = start; time + period <= end; time += period)
            {
                yield return new FiniteIntervalTime(new DateTime(time, DateTimeKind.Utc), new DateTime(time + period, DateTimeKind.Utc));
            }
        }
    }
}
