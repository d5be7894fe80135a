namespace FendaVia.Em2s.Events
{
    /// <summary>
    /// Specifies additional settings of overlapped events query.
    /// </summary>
    public enum OverlappedEventQueryPeriod
    {
        /// <summary>
        /// Do not use.
        /// </summary>
        None,

        /// <summary>
        /// Get annual total.
        /// </summary>
        Year
    }
}
