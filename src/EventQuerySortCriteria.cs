namespace FendaVia.Em2s.Events
{
    /// <summary>
    /// Describes sort criteria for event queries.
    /// </summary>
    public enum EventQuerySortCriteria
    {
        /// <summary>
        /// Sorts by the time an event occurred (from 00:00 00/01/0001).
        /// </summary>
        StartTime,

        /// <summary>
        /// Sorts by the time an event ended (from 00:00 00/01/0001).
        /// </summary>
        EndTime,

        /// <summary>
        /// Sorts by the name of the definition that detected the returned event.
        /// </summary>
        DefinitionName,

        /// <summary>
        /// Sorts by the latest time an event occurred (from 00:00 00/01/0001).
        /// </summary>
        LastOccurrenceStartTime
    }
}
