using System;

namespace FendaVia.Em2s.Events
{
    /// <summary>
    /// Represents information about a faulted <see cref="EventDataGeneratorSource"/> during an <see cref="EventDataGenerationEngine"/> computation.
    /// </summary>
    public sealed class EventDataGeneratorFaultedSource
    {
        private readonly Exception exception;
        private readonly EventDataGeneratorSource source;

        /// <summary>
        /// Initializes a instance of the <see cref="EventDataGeneratorFaultedSource"/> class.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="exception">The faulting exception.</param>
        public EventDataGeneratorFaultedSource(EventDataGeneratorSource source, Exception exception)
        {
            ValidationHelper.IsNotNull(source, "source");
            ValidationHelper.IsNotNull(exception, "exception");

            this.source = source;
            this.exception = exception;
        }

        /// <summary>
        /// Gets the faulting exception.
        /// </summary>
        public Exception Exception
        {
            get
            {
                return exception;
            }
        }

        /// <summary>
        /// Gets the <see cref="EventDataGeneratorSource"/>.
        /// </summary>
        public EventDataGeneratorSource Source
        {
            get
            {
                return source;
            }
        }

        /// <summary>
        /// Gets the display name of the <see cref="EventDataGeneratorFaultedSource"/>.
        /// </summary>
        /// <returns>The display name.</returns>
        /// <remarks>
        /// This is used as the exception message by <see cref="EventDataGeneratorFaultException"/> class.
        /// </remarks>
        public override string ToString()
        {
            // This text becomes the fault exception message, so changing the format changes what
            // users see.
            return StringHelper.FormatCurrentCulture("{0}: {1}", new[] { source.Name, Exception.Message });
        }
    }
}
