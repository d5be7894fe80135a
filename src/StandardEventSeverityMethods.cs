using System;
using System.Collections.Generic;
using System.Linq;

namespace FendaVia.Em2s.Events
{
    /// <summary>
    /// Provides a set of well-known and pre-built event severity methods.
    /// </summary>
    public static class StandardEventSeverityMethods
    {
        #region Fields

        /// <summary>
        /// Critical and Warning ignore their input entirely, including an empty sequence.
        /// </summary>
        private static IEventSeverityMethod critical = new StandardEventSeverityMethod(occurrences => EventSeverity.Critical);

        private static IEventSeverityMethod warning = new StandardEventSeverityMethod(occurrences => EventSeverity.Warning);

        /// <summary>
        /// An empty sequence has no Critical occurrence, so it yields Warning.
        /// </summary>
        private static IEventSeverityMethod @default = new StandardEventSeverityMethod(occurrences => occurrences.Any(
            occurrence => occurrence.Severity == EventSeverity.Critical) ? EventSeverity.Critical : EventSeverity.Warning);

        #endregion

        #region Properties

        /// <summary>
        /// Gets the event severity method that always returns <see cref="EventSeverity.Critical"/> as the event severity.
        /// </summary>
        public static IEventSeverityMethod Critical
        {
            get { return critical; }
        }

        /// <summary>
        /// Gets the event severity method that always returns <see cref="EventSeverity.Warning"/> as the event severity.
        /// </summary>
        public static IEventSeverityMethod Warning
        {
            get { return warning; }
        }

        /// <summary>
        /// Gets the event severity method that returns <see cref="EventSeverity.Critical"/> if at least one
        /// of the event occurrences has a Critical severity, or <see cref="EventSeverity.Warning"/> otherwise.
        /// </summary>
        public static IEventSeverityMethod Default
        {
            get { return @default; }
        }

        #endregion

        /// <summary>
        /// Wraps a delegate so each shared static instance can expose it through
        /// IEventSeverityMethod.
        /// </summary>
        private sealed class StandardEventSeverityMethod : IEventSeverityMethod
        {
            #region Fields

            private readonly Func<IEnumerable<EventOccurrence>, EventSeverity> method;

            #endregion

            #region Constructors

            public StandardEventSeverityMethod(Func<IEnumerable<EventOccurrence>, EventSeverity> method)
            {
                ValidationHelper.IsNotNull(method, nameof(method));

                this.method = method;
            }

            #endregion

            #region IEventSeverityMethod implementation

            public EventSeverity Compute(IEnumerable<EventOccurrence> data)
            {
                // Only the sequence itself is checked for null, not its items, so a null
                // occurrence would fail inside the delegate.
                ValidationHelper.IsNotNull(data, nameof(data));

                return method(data);
            }

            #endregion
        }
    }
}
