using System;
using System.Collections.Generic;
using System.Linq;

namespace FendaVia.Em2s.Events
{
    /// <summary>
    /// Provides a set of well-known and pre-built event occurrence severity methods.
    /// </summary>
    public static class StandardOccurrenceSeverityMethods
    {
        private static IEventOccurrenceSeverityMethod critical = new StandardEventOccurrenceSeverityMethod(occurrences => EventSeverity.Critical);
        private static IEventOccurrenceSeverityMethod warning = new StandardEventOccurrenceSeverityMethod(occurrences => EventSeverity.Warning);
        /// <summary>
        /// Severity on event data is nullable, and a null value counts as non-critical. Empty data
        /// therefore yields Warning.
        /// </summary>
        private static IEventOccurrenceSeverityMethod @default = new StandardEventOccurrenceSeverityMethod(data =>
            data.Any(d => d.Severity.HasValue && d.Severity.Value == EventSeverity.Critical) ? EventSeverity.Critical : EventSeverity.Warning);

        /// <summary>
        /// Gets the event severity method that always returns <see cref="EventSeverity.Critical"/> as the event occurrence severity.
        /// </summary>
        public static IEventOccurrenceSeverityMethod Critical
        {
            get { return critical; }
        }

        /// <summary>
        /// Gets the event severity method that always returns <see cref="EventSeverity.Warning"/> as the event occurrence severity.
        /// </summary>
        public static IEventOccurrenceSeverityMethod Warning
        {
            get { return warning; }
        }

        /// <summary>
        /// Gets the event occurrence severity method that returns <see cref="EventSeverity.Critical"/> if at least one
        /// of the input criteria has a <see cref="EventSeverity.Critical "/> severity value or <see cref="EventSeverity.Warning"/> otherwise.
        /// </summary>
        public static IEventOccurrenceSeverityMethod Default
        {
            get { return @default; }
        }

        /// <summary>
        /// Wraps a delegate so each shared static instance can expose it through
        /// IEventOccurrenceSeverityMethod.
        /// </summary>
        private sealed class StandardEventOccurrenceSeverityMethod : IEventOccurrenceSeverityMethod
        {
            private readonly Func<IEnumerable<EventData>, EventSeverity> method;

            public StandardEventOccurrenceSeverityMethod(Func<IEnumerable<EventData>, EventSeverity> method)
            {
                ValidationHelper.IsNotNull(method, nameof(method));

                this.method = method;
            }

            public EventSeverity Compute(IEnumerable<EventData> data)
            {
                // Items are not checked here, so the Default lambda would throw on a null element.
                ValidationHelper.IsNotNull(data, nameof(data));

                return method(data);
            }
        }
    }
}
