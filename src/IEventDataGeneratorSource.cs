using FendaVia.Em2s.TimeSeries;
using System;

namespace FendaVia.Em2s.Events
{
    /// <summary>
    /// Defines a builder (factory) of event data generator sources.
    /// </summary>
    public interface IEventDataGeneratorSource
    {
        /// <summary>
        /// Declares timeseries dependency and return an object that can provide additional information for that dependency.
        /// This is required to be able to evaluate when to re-run the event data generator.
        /// </summary>
        /// <param name="timeSeries">The time series to depend on.</param>
        /// <returns><see cref="IEventDataGeneratorSourceTimeSeriesDependency"/> to configure more specific details of a dependency.</returns>
        /// <exception cref="ArgumentNullException">Parameter <paramref name="timeSeries" /> is <see langword="null"/>.</exception>
        IEventDataGeneratorSourceTimeSeriesDependency DependsOnTimeSeries(TimeSeriesBase timeSeries);
    }
}
