namespace FendaVia.Em2s.Events
{
    /// <summary>
    /// Describes the type of a change occurred over an event and that is persisted
    /// in the change log (<see cref="IEventManager.GetChangeLogEntries(EventChangeLogCriteria)"/>).
    /// </summary>
    public enum EventChangeLogEntryType
    {
        /// <summary>
        /// An event's quantification value has changed.
        /// </summary>
        Quantification,

        /// <summary>
        /// An event's status has changed.
        /// </summary>
        Status,

        /// <summary>
        /// An event user comment was added.
        /// </summary>
        UserComment,

        /// <summary>
        /// An event change reason was updated.
        /// </summary>
        ChangeReason
    }
}
