using System.Collections.Generic;

namespace FendaVia.Em2s.Events
{
    /// <summary>
    /// Defines a method that returns event occurrence severity based on the event data.
    /// </summary>
    public interface IEventOccurrenceSeverityMethod
    {
        /// <summary>
        /// Computes the event occurrence severity based on the input event data.
        /// </summary>
        /// <param name="data">The input event data.</param>
        /// <returns>The event occurrence severity value based on the provided event data.</returns>
        EventSeverity Compute(IEnumerable<EventData> data);
    }
}
