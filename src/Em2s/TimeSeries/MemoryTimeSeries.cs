using System;
using System.Collections.Generic;
using System.Linq;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// A time series held in memory. Samples are UTC, in whole seconds; one sample per time
    /// (adding at a time already present replaces that sample). Safe to read while samples are added.
    /// </summary>
    public sealed class MemoryTimeSeries : TimeSeriesBase
    {
        private readonly SortedList<DateTime, DataSample> samples = new SortedList<DateTime, DataSample>();

        /// <summary>
        /// Initializes a new instance of the <see cref="MemoryTimeSeries"/> class.
        /// </summary>
        public MemoryTimeSeries(Guid id, string name)
            : base(id, name)
        {
        }

        /// <summary>
        /// Adds a sample.
        /// </summary>
        public void Add(DateTime time, double? value, DataSampleQuality quality = DataSampleQuality.Ok)
        {
            ValidationHelper.IsUtcDateTime(time, nameof(time));
            ValidationHelper.HasNoMillisecond(time, nameof(time));

            var sample = new DataSample(time, value, quality);
            lock (samples)
                samples[time] = sample;
        }

        /// <summary>
        /// Gets the samples whose time is in the query's interval, bounds included, in time order.
        /// </summary>
        public override IEnumerable<DataSample> GetDataSamplesInternal(IntervalTimeSeriesQuery query)
        {
            ValidationHelper.IsNotNull(query, nameof(query));

            lock (samples)
                return samples.Values.Where(s => s.Time >= query.StartTime && s.Time <= query.EndTime).ToArray();
        }

        /// <summary>
        /// Gets the last sample at or before the query's instant, or <see langword="null"/>.
        /// </summary>
        public override DataSample GetDataSampleInternal(InstantTimeSeriesQuery query)
        {
            ValidationHelper.IsNotNull(query, nameof(query));

            lock (samples)
                return samples.Values.LastOrDefault(s => s.Time <= query.Time);
        }
    }
}
