namespace FendaVia.Em2s
{
    /// <summary>
    /// Represents an immutable closed time interval [Start, End] whose bounds are both known.
    /// </summary>
    public sealed class FiniteIntervalTime
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FiniteIntervalTime"/> class; <paramref name="start"/>
        /// may equal <paramref name="end"/> but not follow it.
        /// </summary>
        public FiniteIntervalTime(DateTime start, DateTime end)
        {
            ValidationHelper.IsLessOrEqualThan(start, end, nameof(start));

            this.Start = start;
            this.End = end;
        }

        /// <summary>
        /// Gets the start of the interval.
        /// </summary>
        public DateTime Start { get; }

        /// <summary>
        /// Gets the end of the interval.
        /// </summary>
        public DateTime End { get; }

        /// <summary>
        /// Returns whether <paramref name="other"/> lies entirely inside this interval (bounds inclusive).
        /// </summary>
        public bool Contains(FiniteIntervalTime other)
        {
            ValidationHelper.IsNotNull(other, nameof(other));

            return this.Start <= other.Start && other.End <= this.End;
        }

        /// <summary>
        /// Returns whether <paramref name="time"/> lies strictly between the bounds (Start &lt; time &lt; End).
        /// </summary>
        public bool ContainsStrictly(DateTime time)
        {
            return this.Start < time && time < this.End;
        }

        /// <summary>
        /// Returns whether the two closed intervals share at least one instant (touching bounds count).
        /// </summary>
        public bool IntersectsWith(FiniteIntervalTime other)
        {
            ValidationHelper.IsNotNull(other, nameof(other));

            return this.Start <= other.End && other.Start <= this.End;
        }

        /// <summary>
        /// Returns whether the two intervals really overlap (merely touching bounds do not).
        /// </summary>
        public bool OverlapsWith(FiniteIntervalTime other)
        {
            ValidationHelper.IsNotNull(other, nameof(other));

            return this.Start < other.End && other.Start < this.End;
        }
    }
}
