namespace FendaVia.Em2s
{
    /// <summary>
    /// Provides the sort orders; <see cref="Descending"/> is the default (zero) value.
    /// </summary>
    public enum SortOrder
    {
        /// <summary>
        /// Descending order.
        /// </summary>
        Descending = 0,

        /// <summary>
        /// Ascending order.
        /// </summary>
        Ascending = 1
    }
}
