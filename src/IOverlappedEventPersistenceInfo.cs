namespace FendaVia.Em2s.Events
{
    /// <summary>
    /// Represents persistence information about an event that overlaps another event.
    /// </summary>
    public interface IOverlappedEventPersistenceInfo
    {
        /// <summary>
        /// Gets the overlapping event.
        /// </summary>
        IEventPersistenceInfo Event { get; }

        /// <summary>
        /// Gets the overlap coefficient.
        /// </summary>
        double Coefficient { get; }
    }
}
