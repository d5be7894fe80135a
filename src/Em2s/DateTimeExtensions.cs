namespace FendaVia.Em2s
{
    /// <summary>
    /// Provides extension methods on <see cref="DateTime"/>.
    /// </summary>
    public static class DateTimeExtensions
    {
        /// <summary>
        /// Returns the later of the two date/times.
        /// </summary>
        public static DateTime Max(this DateTime first, DateTime second)
        {
            return first >= second ? first : second;
        }

        /// <summary>
        /// Returns the earlier of the two date/times.
        /// </summary>
        public static DateTime Min(this DateTime first, DateTime second)
        {
            return first <= second ? first : second;
        }
    }
}
