/*
 * Provides four shared methods that reduce an event's sample sequence to one number: average,
 * minimum, maximum and time-weighted mean. Each is a private wrapper instance holding a delegate,
 * created once in a static field and returned by a property. Compute rejects null items and then
 * runs the delegate. All four methods ignore samples marked empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace FendaVia.Em2s.Events
{
    /// <summary>
    /// Defines the standard event occurrence quantification algorithms.
    /// </summary>
    public static class StandardEventOccurrenceQuantificationMethods
    {
        /// <summary>
        /// Gets the average algorithm.
        /// </summary>
        public static IEventOccurrenceQuantificationMethod Average
        {
            get
            {
                return average;
            }
        }

        /// <summary>
        /// Gets the min algorithm.
        /// </summary>
        public static IEventOccurrenceQuantificationMethod Min
        {
            get
            {
                return min;
            }
        }

        /// <summary>
        /// Gets the max algorithm.
        /// </summary>
        public static IEventOccurrenceQuantificationMethod Max
        {
            get
            {
                return max;
            }
        }

        /// <summary>
        /// Gets the weighted mean algorithm.
        /// </summary>
        public static IEventOccurrenceQuantificationMethod WeightedMean
        {
            get
            {
                return weightedMean;
            }
        }

        /// <summary>
        /// Adapts a delegate to the quantification interface, so each standard method needs only a
        /// lambda or a static method.
        /// </summary>
        private sealed class StandardEventOccurrenceQuantificationMethod : IEventOccurrenceQuantificationMethod
        {
            public StandardEventOccurrenceQuantificationMethod(Func<IEnumerable<EventData>, double> method)
            {
                ValidationHelper.IsNotNull(method, "method");

                this.method = method;
            }

            public double Compute(IEnumerable<EventData> data)
            {
                // Null items are rejected before the delegate runs.
                ValidationHelper.AllItemsAreNotNull(data, "data");

                return method(data);
            }

            private readonly Func<IEnumerable<EventData>, double> method;
        }

        /// <summary>
        /// Each value is weighted by the seconds until the next sample, and the last sample gets no
        /// weight. For example, 10 at 0 s, 20 at 10 s and 30 at 30 s give (10·10 + 20·20) / 30 ≈
        /// 16.67. Empty samples are skipped.
        /// </summary>
        private static double ComputeWeightedMean(IEnumerable<EventData> data)
        {
            double timeSpanSum = 0.0;
            double numerator = 0.0;

            double timeSpan;
            EventData lastItem = null;

            foreach (var item in data.Where(item => item.IsEmpty == false))
            {
                // Each pair of consecutive non-empty samples adds the earlier value multiplied by
                // the seconds between the two samples.
                if (lastItem != null)
                {
                    timeSpan = (item.Time - lastItem.Time).TotalSeconds;
                    timeSpanSum += timeSpan;

                    numerator += (lastItem.Value.Value * timeSpan);

                    lastItem = null;
                }

                lastItem = item;
            }

            // The sum is zero when there is a single sample or when all samples share one time. In
            // that case the last sample's value is returned.
            if (timeSpanSum == 0.0)
            {
                return lastItem.Value.Value;
            }

            return numerator / timeSpanSum;
        }

        /// <summary>
        /// Average, Min and Max run over the non-empty samples only. When none are left, LINQ's
        /// Average, Min and Max throw InvalidOperationException.
        /// </summary>
        private static IEventOccurrenceQuantificationMethod average = new StandardEventOccurrenceQuantificationMethod((IEnumerable<EventData> dataList) => dataList.Where(data => data.IsEmpty == false).Average(data => data.Value.Value));
        private static IEventOccurrenceQuantificationMethod min = new StandardEventOccurrenceQuantificationMethod((IEnumerable<EventData> dataList) => dataList.Where(data => data.IsEmpty == false).Min(data => data.Value.Value));
        private static IEventOccurrenceQuantificationMethod max = new StandardEventOccurrenceQuantificationMethod((IEnumerable<EventData> dataList) => dataList.Where(data => data.IsEmpty == false).Max(data => data.Value.Value));
        private static IEventOccurrenceQuantificationMethod weightedMean = new StandardEventOccurrenceQuantificationMethod(ComputeWeightedMean);
    }
}
