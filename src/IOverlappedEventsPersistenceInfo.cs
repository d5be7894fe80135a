using System.Collections.Generic;

namespace FendaVia.Em2s.Events
{
    /// <summary>
    /// Represents persistence information about an event and the events overlapping it.
    /// </summary>
    public interface IOverlappedEventsPersistenceInfo
    {
        /// <summary>
        /// Gets the event the overlaps were found for.
        /// </summary>
        IEventPersistenceInfo Event { get; }

        /// <summary>
        /// Gets the events overlapping the event.
        /// </summary>
        IReadOnlyList<IOverlappedEventPersistenceInfo> Overlaps { get; }
    }
}
