using System;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Runtime.Serialization;

namespace FendaVia.Em2s.Events
{
    /// <summary>
    /// Represents a time-stamped occurrence of an event.
    /// </summary>
    /// <remarks>
    /// An event occurrence is a time-stamped record of an event having a value representing the seriousness of the event.
    /// </remarks>
    [DataContract(Name = "Occurrence", Namespace = "http://schemas.vendor.example/em2s/1.0.0")]
    public sealed class EventOccurrence : IWeightedValue<Double>
    {
        #region Private Fields

        [DataMember(Name = "Source")]
        private readonly EventSource source;

        [DataMember(Name = "SourceDetail")]
        private readonly String sourceDetail;

        /// <summary>
        /// The interval is the working value; the two serialized fields below are only copied from
        /// it when serializing.
        /// </summary>
        private FiniteIntervalTime interval;

        [DataMember(Name = "StartTime")]
        private DateTime startTimeSerialized;
        [DataMember(Name = "EndTime")]
        private DateTime? endTimeSerialized;

        private Int32 id;

        private EventSeverity severity;

        #endregion Private Fields

        #region Public Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="EventOccurrence"/> class.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="startTime">The start time. startTime must be a coordinated universal time (UTC)</param>
        public EventOccurrence(EventSource source, DateTime startTime)
            : this(source, startTime, String.Empty)
        {
            ValidationHelper.IsUtcDateTime(startTime, "startTime");

            // Repeats the chained constructor's work; the result is a zero-length interval at
            // startTime, marked closed.
            this.interval = new FiniteIntervalTime(startTime, startTime);
            this.source = source;
            this.IsClosed = true;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EventOccurrence"/> class.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="startTime">The start time. startTime must be a coordinated universal time (UTC)</param>
        /// <param name="sourceDetail">The source detail.</param>
        public EventOccurrence(EventSource source, DateTime startTime, String sourceDetail)
        {
            ValidationHelper.IsUtcDateTime(startTime, "startTime");

            this.interval = new FiniteIntervalTime(startTime, startTime);
            this.source = source;
            this.sourceDetail = sourceDetail;

            this.IsClosed = true;
        }

        #endregion Public Constructors

        #region Public properties

        /// <summary>
        /// Gets the <see cref="Event"/> the current occurrence belong.
        /// </summary>
        public Event Event { get; internal set; }

        /// <summary>
        /// Gets a value indicating the moment the event was detected.
        /// </summary>
        /// <remarks>
        /// StartTime is an universal coordinated time (UTC).
        /// </remarks>
        public DateTime StartTime
        {
            get
            {
                return this.interval.Start;
            }

            internal set
            {
                ValidationHelper.IsUtcDateTime(value, "value");
                ValidationHelper.HasNoMillisecond(value, "value");
                // Checked before overlaps: a start after the current end throws
                // ArgumentOutOfRangeException, for example start 10:05 with end 10:00.
                if (value > this.EndTime)
                {
                    throw new ArgumentOutOfRangeException("value", value, EventsResources.OccurrenceEventStartTimeShouldBeBeforeEndTime);
                }
                var newInterval = new FiniteIntervalTime(value, this.EndTime);
                if (this.Event != null)
                {
                    // Once attached, an occurrence may not start before its event, and it may not
                    // overlap any other occurrence of that event; itself is skipped.
                    if (value < this.Event.StartTime)
                    {
                        throw new ArgumentOutOfRangeException("value", value, EventsResources.EventOccurenceStartTimeAfterEventStartTime);
                    }
                    if (this.Event.Occurrences.Where(occurrence => occurrence != this).Any(occurrence => occurrence.Interval.OverlapsWith(newInterval)))
                    {
                        throw new InvalidOperationException(EventsResources.UnableToOverlapsEventOccurrence);
                    }
                }
                this.interval = newInterval;
            }
        }

        /// <summary>
        /// Gets the moment the event was no more detected.
        /// </summary>
        /// <remarks>
        /// EndTime is an universal coordinated time (UTC).
        /// </remarks>
        public DateTime EndTime
        {
            get
            {
                return this.interval.End;
            }

            internal set
            {
                ValidationHelper.IsUtcDateTime(value, "value");
                ValidationHelper.HasNoMillisecond(value, "value");
                // End may equal start, which gives a zero-length occurrence with a weight of 0.
                ContractReboot.Requires<ArgumentOutOfRangeException>(this.StartTime <= value, null);
                var newInterval = new FiniteIntervalTime(interval.Start, value);
                // Only overlap with sibling occurrences is checked here; the event start bound
                // applies only when the start moves.
                if (this.Event != null && this.Event.Occurrences.Where(occurrence => occurrence != this).Any(occurrence => occurrence.Interval.OverlapsWith(newInterval)))
                {
                    throw new InvalidOperationException(EventsResources.UnableToOverlapsEventOccurrence);
                }
                this.interval = newInterval;
            }
        }

        /// <summary>
        /// The quantification computed of the overall EventData during the occurrence;
        /// this value is not applicable for judging an event but used in order to produce a worse/best case...
        /// </summary>
        [DataMember(Name = "Quantification")]
        public Double Quantification { get; set; }

        /// <summary>
        /// Gets the severity of the event.
        /// </summary>
        public EventSeverity Severity
        {
            get
            {
                return this.severity;
            }

            internal set
            {
                ValidationHelper.IsDefined(value, "value");
                this.severity = value;
            }
        }

        /// <summary>
        /// Gets the source.
        /// </summary>
        public EventSource Source
        {
            get
            {
                return this.source;
            }
        }

        /// <summary>
        /// Gets the detail about the source.
        /// </summary>
        public String SourceDetail
        {
            get
            {
                return this.sourceDetail;
            }
        }

        /// <summary>
        /// Gets the occurrence time interval.
        /// </summary>
        public FiniteIntervalTime Interval { get { return this.interval; } }

        #endregion Public properties

        Double IWeightedValue<Double>.Value
        {
            get { return this.Quantification; }
        }

        Double IWeightedValue<Double>.Weight
        {
            // The weight is the duration in seconds, so a 10:00 to 10:02 occurrence weighs 120 and
            // a zero-length one weighs 0.
            get { return (this.EndTime - this.StartTime).TotalSeconds; }
        }

        #region Internal properties

        internal Int32 Id
        {
            get
            {
                return this.id;
            }

            set
            {
                ValidationHelper.IsValidId(value, "value");
                this.id = value;
            }
        }

        internal Boolean IsClosed { get; set; }

        #endregion Internal properties

        #region Public methods

        /// <summary>
        /// Returns a <see cref="String"/> that represents the current <see cref="Object"/>.
        /// </summary>
        /// <returns>A <see cref="String"/>.</returns>
        public override String ToString()
        {
            return StringHelper.FormatCurrentCulture("{0} -> {1} (Quantification: {2})", this.StartTime, this.EndTime, this.Quantification);
        }

        #endregion Public methods

        [OnSerializing]
        void OnSerializing(StreamingContext context)
        {
            // The serialized fields mirror the interval only at this point; they go stale between
            // serializations.
            this.startTimeSerialized = this.interval.Start;
            this.endTimeSerialized = this.interval.End;
        }

        [OnDeserializing]
        void OnDeserializing(StreamingContext context)
        {
            // The type is serialize-only: any deserialization attempt throws
            // NotSupportedException.
            throw new NotSupportedException(StringHelper.FormatCurrentCulture(EventsResources.DeserializationTypeNotSupported, this.GetType().Name));
        }
    }
}
