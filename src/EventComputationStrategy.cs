namespace FendaVia.Em2s.Events
{
    /// <summary>
    /// Represents the event computation strategy applied to the events already persisted
    /// and that could now be re-detected depending on given event definitions.
    /// </summary>
    public enum EventComputationStrategy
    {
        /// <summary>
        /// Keep all of the already detected events, including the Closed ones (which then may have multiple occurrences).
        /// </summary>
        Keep,

        /// <summary>
        /// Logically delete all of the already detected events.
        /// </summary>
        Delete
    }
}
