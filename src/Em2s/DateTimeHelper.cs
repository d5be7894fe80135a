namespace FendaVia.Em2s
{
    /// <summary>
    /// Provides UTC, whole-second date/time helpers.
    /// </summary>
    public static class DateTimeHelper
    {
        /// <summary>
        /// Gets <see cref="DateTime.MinValue"/> as a UTC date/time.
        /// </summary>
        public static DateTime UtcMinValueInSeconds
        {
            get { return new DateTime(0, DateTimeKind.Utc); }
        }

        /// <summary>
        /// Gets <see cref="DateTime.MaxValue"/> truncated to whole seconds, as a UTC date/time.
        /// </summary>
        public static DateTime UtcMaxValueInSeconds
        {
            get { return new DateTime(DateTime.MaxValue.Ticks - DateTime.MaxValue.Ticks % TimeSpan.TicksPerSecond, DateTimeKind.Utc); }
        }

        /// <summary>
        /// Returns <paramref name="value"/> with the given kind, or <c>null</c> when it is <c>null</c>.
        /// </summary>
        public static DateTime? SpecifyKind(DateTime? value, DateTimeKind kind)
        {
            return value.HasValue ? DateTime.SpecifyKind(value.Value, kind) : null;
        }
    }
}
