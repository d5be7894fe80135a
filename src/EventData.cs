/*
 * Immutable time-stamped sample for event computation: a UTC whole-second time, an optional value
 * and an optional severity. A null value marks an empty sample, which is how gaps are represented.
 * Instances come only from the factory methods.
 */
using System.Diagnostics.Contracts;

namespace FendaVia.Em2s.Events
{
    public sealed class EventData
    {
        private readonly double? value;
        private readonly DateTime time;
        private readonly EventSeverity? severity;

        private EventData(DateTime time, double? value, EventSeverity? severity)
        {
            ValidationHelper.IsUtcDateTime(time, "time");
            ValidationHelper.HasNoMillisecond(time, "time");
            ValidationHelper.IsDefined(severity, "severity");

            this.time = time;
            this.value = value;
            this.severity = severity;
        }

        public DateTime Time { get { return time; } }

        public double? Value { get { return value; } }

        public EventSeverity? Severity{ get { return severity; } }

        /// <summary>
        /// Emptiness depends only on the value; a sample with a value but no severity is not empty.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                if (!value.HasValue)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Severity defaults to Warning when not given.
        /// </summary>
        public static EventData Create(DateTime time, double value)
        {
            ValidationHelper.IsUtcDateTime(time, "time");
            ValidationHelper.HasNoMillisecond(time, "time");

            return Create(time, value, EventSeverity.Warning);
        }

        public static EventData Create(DateTime time, double value, EventSeverity? severity)
        {
            ValidationHelper.IsUtcDateTime(time, "time");
            ValidationHelper.HasNoMillisecond(time, "time");

            return new EventData(time, value, severity);
        }

        /// <summary>
        /// Empty samples carry neither a value nor a severity.
        /// </summary>
        public static EventData CreateEmpty(DateTime time)
        {
            ValidationHelper.IsUtcDateTime(time, "time");
            ValidationHelper.HasNoMillisecond(time, "time");

            return new EventData(time, null, null);
        }

        /// <summary>
        /// Formats as [time] = value using the current culture.
        /// </summary>
        public override string ToString()
        {
            return StringHelper.FormatCurrentCulture("[{0}] = {1}", Time, StringHelper.ToString(Value));
        }

    }
}
