using System;
using System.Collections.Generic;

namespace FendaVia.Em2s.TimeSeries
{
    /// <summary>
    /// A time series. Series are compared by reference.
    /// </summary>
    public abstract class TimeSeriesBase
    {
        private readonly Guid id;
        private readonly string name;

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeSeriesBase"/> class.
        /// </summary>
        protected TimeSeriesBase(Guid id, string name)
        {
            ValidationHelper.IsValidId(id, nameof(id));
            ValidationHelper.IsNotNullOrWhiteSpace(name, nameof(name));

            this.id = id;
            this.name = name;
        }

        /// <summary>
        /// Gets the identifier.
        /// </summary>
        public Guid Id
        {
            get { return id; }
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        public string Name
        {
            get { return name; }
        }

        /// <summary>
        /// Gets the samples whose time is in the query's interval, bounds included, in time order.
        /// </summary>
        public abstract IEnumerable<DataSample> GetDataSamplesInternal(IntervalTimeSeriesQuery query);

        /// <summary>
        /// Gets the sample valid at the query's instant (the last one at or before it), or <see langword="null"/>.
        /// </summary>
        public abstract DataSample GetDataSampleInternal(InstantTimeSeriesQuery query);

        /// <summary>
        /// Creates a sample with no value and <see cref="DataSampleQuality.Missing"/> quality.
        /// </summary>
        public virtual DataSample CreateMissingDataSample(DateTime time)
        {
            return new DataSample(time, null, DataSampleQuality.Missing);
        }
    }
}
