using FendaVia.Em2s.TimeSeries;
using System;

namespace FendaVia.Em2s.Events
{
    /// <summary>
    /// Represents information about the <see cref="EventDataGenerationEngine"/> computation.
    /// </summary>
    public sealed class EventDataGenerationContextSource
    {
        private readonly EventDataGeneratorSource source;
        private readonly DateTime startTime;
        private readonly DateTime endTime;
        private readonly EventComputeOptions computeOptions;
        private readonly TimeSeriesInputsDataSamples inputDataSamples;

        /// <summary>
        /// Initializes a instance of the <see cref="EventDataGenerationContextSource"/> class.
        /// </summary>
        /// <param name="source">The <see cref="EventDataGeneratorSource"/> that started the event data generation.</param>
        /// <param name="startTime">The start of the event generation.</param>
        /// <param name="endTime">The end of the event generation.</param>
        /// <param name="computeOptions">The <see cref="EventComputeOptions"/>.</param>
        /// <param name="inputDataSamples">The <see cref="TimeSeriesInputsDataSamples"/> object if it is request by the <paramref name="source"/>.</param>
        public EventDataGenerationContextSource(EventDataGeneratorSource source, DateTime startTime, DateTime endTime, EventComputeOptions computeOptions, TimeSeriesInputsDataSamples inputDataSamples)
        {
            ValidationHelper.IsNotNull(source, "source");
            // Both bounds must be UTC with no millisecond part, and the start may equal the end,
            // so an empty range is allowed.
            ValidationHelper.IsUtcDateTime(startTime, "startTime");
            ValidationHelper.HasNoMillisecond(startTime, "startTime");
            ValidationHelper.IsUtcDateTime(endTime, "endTime");
            ValidationHelper.HasNoMillisecond(endTime, "endTime");
            ValidationHelper.IsLessOrEqualThan(startTime, endTime);
            ValidationHelper.IsNotNull(computeOptions, "computeOptions");
            // Input samples are required here even though the parameter text says they exist only
            // on request; callers must pass an object, which may be empty.
            ValidationHelper.IsNotNull(inputDataSamples, "inputDataSamples");

            this.source = source;
            this.startTime = startTime;
            this.endTime = endTime;
            this.computeOptions = computeOptions;
            this.inputDataSamples = inputDataSamples;
        }

        /// <summary>
        /// Initializes a instance of the <see cref="EventDataGenerationContextSource"/> class.
        /// </summary>
        /// <param name="sourceContext">The source <see cref="EventDataGenerationContextSource"/>.</param>
        /// <param name="startTime">The start of the event generation.</param>
        /// <param name="endTime">The end of the event generation.</param>
        internal EventDataGenerationContextSource(EventDataGenerationContextSource sourceContext, DateTime startTime, DateTime endTime)
            : this(sourceContext.source, startTime, endTime, sourceContext.ComputeOptions, sourceContext.InputDataSamples)
        {
            // The range checks repeat the ones the chained constructor already ran; the options
            // and input samples are taken from the original context with the new range.
            ValidationHelper.IsNotNull(sourceContext, "sourceContext");
            ValidationHelper.IsUtcDateTime(startTime, "startTime");
            ValidationHelper.HasNoMillisecond(startTime, "startTime");
            ValidationHelper.IsUtcDateTime(endTime, "endTime");
            ValidationHelper.HasNoMillisecond(endTime, "endTime");
            ValidationHelper.IsLessOrEqualThan(startTime, endTime);
        }

        /// <summary>
        /// Gets the definition.
        /// </summary>
        public EventDefinition Definition
        {
            get
            {
                return source.Definition;
            }
        }

        /// <summary>
        /// Gets the entity.
        /// </summary>
        public EntityBase Entity
        {
            get
            {
                return source.Entity;
            }
        }

        /// <summary>
        /// Gets whether the source corresponds to a periodic event data generation.
        /// </summary>
        public bool IsPeriodic
        {
            get
            {
                return source.IsPeriodic;
            }
        }

        /// <summary>
        /// Gets the start of the event generation.
        /// </summary>
        public DateTime StartTime
        {
            get
            {
                return startTime;
            }
        }

        /// <summary>
        /// Gets the end of the event generation.
        /// </summary>
        public DateTime EndTime
        {
            get
            {
                return endTime;
            }
        }

        /// <summary>
        /// Gets the <see cref="EventComputeOptions"/>.
        /// </summary>
        public EventComputeOptions ComputeOptions
        {
            get
            {
                return computeOptions;
            }
        }

        /// <summary>
        /// Gets the <see cref="TimeSeriesInputsDataSamples"/> object if it is request by the <see cref="EventDataGeneratorSource"/>.
        /// </summary>
        public TimeSeriesInputsDataSamples InputDataSamples
        {
            get
            {
                return inputDataSamples;
            }
        }

        /// <summary>
        /// Internal access to the raw generator source, used to build narrower contexts for the
        /// same source.
        /// </summary>
        internal EventDataGeneratorSource Source
        {
            get
            {
                return source;
            }
        }

        /// <summary>
        /// Gets the display name of the <see cref="EventDataGenerationContextSource"/>.
        /// </summary>
        /// <returns>The display name.</returns>
        public override string ToString()
        {
            return source.Name;
        }
    }
}
