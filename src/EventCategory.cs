namespace FendaVia.Em2s.Events
{
    /// <summary>
    /// Specifies the type of the event generated in the application.
    /// </summary>
    public enum EventCategory
    {
        /// <summary>
        /// The event was detected within a process.
        /// </summary>
        Process,

        /// <summary>
        /// The event is a system one.
        /// </summary>
        System
    }
}
