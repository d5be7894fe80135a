/*
 * Names one generator source for a computation, with an optional StartTime and EndTime that must
 * be UTC whole-second times when set. The source is fixed at construction and cannot be null.
 */
using System.Diagnostics.Contracts;

namespace FendaVia.Em2s.Events
{
    public sealed class EventComputeOptionsSourceOptions
    {
        private readonly EventDataGeneratorSource source;
        private DateTime? startTime;
        private DateTime? endTime;

        public EventComputeOptionsSourceOptions(EventDataGeneratorSource source)
        {
            ValidationHelper.IsNotNull(source, "source");
            this.source = source;
        }

        public EventDataGeneratorSource Source { get { return source; } }

        /// <summary>
        /// Unset values stay null; this class gives null no further meaning.
        /// </summary>
        public DateTime? StartTime
        {
            get { return startTime; }
            set
            {
                ValidationHelper.IsUtcDateTime(value, "value");
                ValidationHelper.HasNoMillisecond(value, "value");
                startTime = value;
            }
        }

        public DateTime? EndTime
        {
            get { return endTime; }
            set
            {
                ValidationHelper.IsUtcDateTime(value, "value");
                ValidationHelper.HasNoMillisecond(value, "value");
                endTime = value;
            }
        }
    }
}
