using System;

namespace FendaVia.Em2s.Events
{
    /// <summary>
    /// Represents the <see cref="EventDataGenerationEngine"/> configuration information of an <see cref="EventDataGeneratorSource"/> instance.
    /// </summary>
    public abstract class EventDataGeneratorConfigurationBase
    {
        private DateTime? lastComputeTime;

        internal EventDataGeneratorConfigurationBase()
        {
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
                // Null is allowed and means no compute has happened yet; a set value must be UTC
                // with whole seconds.
                ValidationHelper.IsUtcDateTime(value, "value");
                ValidationHelper.HasNoMillisecond(value, "value");

                lastComputeTime = value;
            }
        }
    }
}
