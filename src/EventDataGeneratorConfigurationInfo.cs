using System;

namespace FendaVia.Em2s.Events
{
    /// <summary>
    /// Represents the configuration information.
    /// </summary>
    public sealed class EventDataGeneratorConfigurationInfo
    {
        private DateTime? lastComputeTime;

        /// <summary>
        /// Initializes a instance of the <see cref="EventDataGeneratorConfigurationInfo"/> class.
        /// </summary>
        /// <param name="lastComputeTime">The last compute time.</param>
        public EventDataGeneratorConfigurationInfo(DateTime? lastComputeTime)
        {
            // Same rules as the setter: null or a UTC time with no millisecond part.
            ValidationHelper.IsUtcDateTime(lastComputeTime, "lastComputeTime");
            ValidationHelper.HasNoMillisecond(lastComputeTime, "lastComputeTime");

            this.lastComputeTime = lastComputeTime;
        }

        /// <summary>
        /// Gets or sets the last compute time.
        /// </summary>
        public DateTime? LastComputeTime
        {
            get
            {
                return lastComputeTime;
            }
            set
            {
                ValidationHelper.IsUtcDateTime(value, "value");
                ValidationHelper.HasNoMillisecond(value, "value");

                lastComputeTime = value;
            }
        }
    }
}
