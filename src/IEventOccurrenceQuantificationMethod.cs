namespace FendaVia.Em2s.Events
{
    using System.Collections.Generic;

    /// <summary>
    /// Provides a method to compute a value by quantifying event occurrence related aspects such as severity,
    /// impact or extent and so on.
    /// </summary>
    public interface IEventOccurrenceQuantificationMethod
    {
        /// <summary>
        /// Computes a value for an event occurrence by quantifying the given event data.
        /// </summary>
        double Compute(IEnumerable<EventData> data);
    }
}
