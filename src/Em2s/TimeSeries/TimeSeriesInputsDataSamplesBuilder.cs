using System;
using System.Collections.Generic;
using System.Linq;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// Builds a <see cref="TimeSeriesInputsDataSamples"/>, one time series at a time.
    /// </summary>
    public sealed class TimeSeriesInputsDataSamplesBuilder
    {
        private readonly Dictionary<TimeSeriesBase, IReadOnlyList<DataSample>> samples = new Dictionary<TimeSeriesBase, IReadOnlyList<DataSample>>();

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeSeriesInputsDataSamplesBuilder"/> class.
        /// </summary>
        public TimeSeriesInputsDataSamplesBuilder()
        {
        }

        /// <summary>
        /// Adds (a copy of) the samples of a time series; a time series can be added once.
        /// </summary>
        public void Add(TimeSeriesBase timeSeries, IEnumerable<DataSample> samples)
        {
            ValidationHelper.IsNotNull(timeSeries, nameof(timeSeries));
            ValidationHelper.AllItemsAreNotNull(samples, nameof(samples));

            if (this.samples.ContainsKey(timeSeries))
                throw new ArgumentException(StringHelper.FormatInvariantCulture("The time series '{0}' is already added.", timeSeries.Name), nameof(timeSeries));

            this.samples.Add(timeSeries, Array.AsReadOnly(samples.ToArray()));
        }

        /// <summary>
        /// Builds the inputs from the time series added so far.
        /// </summary>
        public TimeSeriesInputsDataSamples Build()
        {
            return new TimeSeriesInputsDataSamples(new Dictionary<TimeSeriesBase, IReadOnlyList<DataSample>>(samples));
        }
    }
}
