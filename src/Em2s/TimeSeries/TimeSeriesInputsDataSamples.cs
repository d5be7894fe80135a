using System.Collections.Generic;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// The samples read for each time series a generator depends on.
    /// </summary>
    public sealed class TimeSeriesInputsDataSamples
    {
        private readonly IReadOnlyDictionary<TimeSeriesBase, IReadOnlyList<DataSample>> samples;

        internal TimeSeriesInputsDataSamples(IReadOnlyDictionary<TimeSeriesBase, IReadOnlyList<DataSample>> samples)
        {
            this.samples = samples;
        }

        /// <summary>
        /// Gets the samples of <paramref name="timeSeries"/>, in time order; throws
        /// <see cref="KeyNotFoundException"/> when it is not one of the inputs.
        /// </summary>
        public IReadOnlyList<DataSample> this[TimeSeriesBase timeSeries]
        {
            get
            {
                ValidationHelper.IsNotNull(timeSeries, nameof(timeSeries));

                if (!samples.TryGetValue(timeSeries, out var result))
                    throw new KeyNotFoundException(StringHelper.FormatInvariantCulture("The time series '{0}' is not an input.", timeSeries.Name));

                return result;
            }
        }
    }
}
