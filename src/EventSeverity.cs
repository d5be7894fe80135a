namespace FendaVia.Em2s.Events
{
    /// <summary>
    /// Provides the well-known severity types the event produced by compute but also the event occurrences and event data.
    /// </summary>
    public enum EventSeverity
    {
        /// <summary>
        /// Critical event severity.
        /// </summary>
        [LocalizableEnumMemberDisplayName(typeof(EventsUIResources), nameof(EventsUIResources.StatusCritical))]
        Critical,

        /// <summary>
        /// Warning event severity.
        /// </summary>
        [LocalizableEnumMemberDisplayName(typeof(EventsUIResources), nameof(EventsUIResources.StatusWarning))]
        Warning
    }
}
