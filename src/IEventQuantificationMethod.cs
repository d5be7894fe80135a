using System.Collections.Generic;

namespace FendaVia.Em2s.Events
{
    /// <summary>
    /// Provides a method to compute a value by quantifying 
    /// event aspects such as severity, impact or extent and so on.
    /// </summary>
    public interface IEventQuantificationMethod
    {
        /// <summary>
        /// Computes a value for an event by quantifying event occurrences.
        /// </summary>
        /// <param name="occurrences">The event occurrences to be used to compute the event quantification value.</param>
        /// <returns>A value that represents impact, severity or some other metric computed over event occurrences.</returns>
        double Compute(IEnumerable<EventOccurrence> occurrences);
    }
}
