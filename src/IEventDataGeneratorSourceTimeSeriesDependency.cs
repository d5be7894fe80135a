using System;

namespace FendaVia.Em2s.Events
{
    /// <summary>
    /// Defines a builder class used to setup the <see cref="EventDataGeneratorSource"/> with exact additional requirements for a time series dependency.
    /// </summary>
    public interface IEventDataGeneratorSourceTimeSeriesDependency
    {
        /// <summary>
        /// The data sample at the beginning of a specified period should be included in the event data generation context.
        /// </summary>        
        IEventDataGeneratorSourceTimeSeriesDependency IncludeBeginningDataSample();

        /// <summary>
        /// The time series values included in the event data generation should cover a period before the dependency
        /// period for the <paramref name="duration"/>.
        /// </summary>
        /// <param name="duration">The duration to take before the dependency event computation.</param>
        /// <returns>The updated builder to enable further configuration of the object.</returns>
        IEventDataGeneratorSourceTimeSeriesDependency TakeBefore(TimeSpan duration);
    }
}
