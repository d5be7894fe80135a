namespace FendaVia.Em2s
{
    /// <summary>
    /// Represents a time interval whose bounds may be open (<c>null</c>).
    /// </summary>
    public class IntervalTime
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IntervalTime"/> class.
        /// </summary>
        public IntervalTime(DateTime? start, DateTime? end)
        {
            if (start.HasValue && end.HasValue)
            {
                ValidationHelper.IsLessOrEqualThan(start.Value, end.Value, nameof(start));
            }

            this.Start = start;
            this.End = end;
        }

        /// <summary>
        /// Gets the start of the interval (<c>null</c>: no lower bound).
        /// </summary>
        public DateTime? Start { get; }

        /// <summary>
        /// Gets the end of the interval (<c>null</c>: no upper bound).
        /// </summary>
        public DateTime? End { get; }
    }
}
