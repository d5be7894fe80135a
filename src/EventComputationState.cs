namespace FendaVia.Em2s.Events
{
    /// <summary>
    /// Represents an enumeration of event computation states.
    /// </summary>
    /// <remarks>Event computations can perform in parallel, so an event monitor manager must be thread-safe.</remarks>
    public enum EventComputationState
    {

        /// <summary>
        /// The event computation is stopped.
        /// </summary>
        Stopped,

        /// <summary>
        /// The event computation is in progress.
        /// </summary>
        InProgress,

        /// <summary>
        /// The event computation has completed and did not detected any events.
        /// </summary>
        Succedeed,

        /// <summary>
        /// The event computation has completed with errors.
        /// </summary>
        Failed,
        
        /// <summary>
        /// The event computation has completed and detected some events.
        /// </summary>
        Warning
    }
}
