using System.Collections.Generic;

namespace FendaVia.Em2s.Events
{
    /// <summary>
    /// Provides methods to work with an event severity which is related to the entire event's occurrences.
    /// </summary>
    public interface IEventSeverityMethod
    {
        /// <summary>
        /// Computes the severity over all the event occurrences.
        /// </summary>
        EventSeverity Compute(IEnumerable<EventOccurrence> occurrences);
    }
}
