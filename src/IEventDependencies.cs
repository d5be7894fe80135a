using System;

namespace FendaVia.Em2s.Events
{
    /// <summary>
    /// Provides methods to register event data generators for event definitions.
    /// </summary>
    public interface IEventDependencies
    {
        /// <summary>
        /// Registers an event data generator method for an event definition.
        /// </summary>
        /// <param name="definition">The assotiated definition this generator relates to.</param>
        /// <param name="method">The method providing core event data generator's functionality.</param>
        /// <returns>An object that allows to further configure the data generator's execution configuration.</returns>
        IEventDataGeneratorSource RegisterEventDataGenerator(EventDefinition definition, EventDataGeneratorMethod method);

        /// <summary>
        /// Registers an event data generator method for running in a specific time period.
        /// </summary>
        /// <param name="definition">The assotiated definition this generator relates to.</param>
        /// <param name="method">The method providing core event data generator's functionality.</param>
        /// <param name="period">The period to run the method within in a specified time period.</param>
        /// <returns>An object that allows to further configure the data generator's execution configuration.</returns>
        IEventDataGeneratorSource RegisterEventDataGenerator(EventDefinition definition, PeriodicEventDataGeneratorMethod method, TimeSpan period);
    }
}
