using System;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// One sample of a time series: a time, a value (null when none is known) and a quality.
    /// </summary>
    public sealed class DataSample
    {
        private readonly DateTime time;
        private readonly double? value;
        private readonly DataSampleQuality quality;

        /// <summary>
        /// Initializes a new instance of the <see cref="DataSample"/> class.
        /// </summary>
        public DataSample(DateTime time, double? value, DataSampleQuality quality)
        {
            ValidationHelper.IsDefined(quality, nameof(quality));

            this.time = time;
            this.value = value;
            this.quality = quality;
        }

        /// <summary>
        /// Gets the time of the sample.
        /// </summary>
        public DateTime Time
        {
            get { return time; }
        }

        /// <summary>
        /// Gets the value, or <see langword="null"/> when none is known.
        /// </summary>
        public double? Value
        {
            get { return value; }
        }

        /// <summary>
        /// Gets the quality.
        /// </summary>
        public DataSampleQuality Quality
        {
            get { return quality; }
        }
    }
}
