namespace FendaVia.Em2s
{
    /// <summary>
    /// Provides the sort orders; <see cref="Ascending"/> is the default (zero) value, which
    /// EventManager relies on when it reads a source's stored events oldest first.
    /// </summary>
    public enum SortOrder
    {
        /// <summary>
        /// Ascending order.
        /// </summary>
        Ascending = 0,

        /// <summary>
        /// Descending order.
        /// </summary>
        Descending = 1
    }
}
