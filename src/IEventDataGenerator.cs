using System;

namespace FendaVia.Em2s.Events
{
    /// <summary>
    /// Defines a generator that transforms input data into event data.
    /// </summary>
    public interface IEventDataGenerator
    {
        /// <summary>
        /// Transforms input data into event data destined to evaluate detecting events.
        /// </summary>
        /// <param name="context">An object that provides event data generator's context used to generate event data.</param>
        /// <returns>The generated event data.</returns>
        /// <exception cref="ArgumentNullException">Parameter <paramref name="context" /> is <see langword="null" />.</exception>
        GeneratedEventData Generate(EventDataGenerationContext context);
    }
}
