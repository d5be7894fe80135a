using System;
using System.Collections.Generic;
using System.Linq;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Em2s.Events
{
    /// <summary>
    /// Provides a set of well-known and pre-built event quantification methods. 
    /// </summary>
    public static class StandardEventQuantificationMethods
    {
        #region Fields

        /// <summary>
        /// Average, Min and Max rely on LINQ, so an empty occurrence sequence throws
        /// InvalidOperationException rather than returning a value.
        /// </summary>
        private static IEventQuantificationMethod average = new StandardEventQuantificationMethod(
                                                            occurrences => occurrences.Average(occurrence => occurrence.Quantification));

        private static IEventQuantificationMethod min = new StandardEventQuantificationMethod(
                                                        occurrences => occurrences.Min(occurrence => occurrence.Quantification));

        private static IEventQuantificationMethod max = new StandardEventQuantificationMethod(
                                                        occurrences => occurrences.Max(occurrence => occurrence.Quantification));

        /// <summary>
        /// Unlike the LINQ-based methods, this one returns 0 for empty input instead of throwing.
        /// </summary>
        private static IEventQuantificationMethod weightedMean = new StandardEventQuantificationMethod(ComputeWeightedMean);

        #endregion

        #region Properties

        /// <summary>
        /// Gets the quantification method that returns the average (arithmetic mean) of event occurrences.
        /// </summary>
        public static IEventQuantificationMethod Average
        {
            get { return average; }
        }

        /// <summary>
        /// Gets the quantification method that returns the minimum value among the event occurrences.
        /// </summary>
        public static IEventQuantificationMethod Min
        {
            get { return min; }
        }

        /// <summary>
        /// Gets the quantification method that returns the maximum value among the event occurrences.
        /// </summary>
        public static IEventQuantificationMethod Max
        {
            get { return max; }
        }

        /// <summary>
        /// Gets the quantification method that returns the weighted average of event occurrences. The weight used for each value is the event's duration.
        /// </summary>
        /// <value>
        /// The weighted mean.
        /// </value>
        public static IEventQuantificationMethod WeightedMean
        {
            get { return weightedMean; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Zero-length occurrences are dropped first because their duration weight is zero. A
        /// single remaining occurrence returns its own value, and none returns 0.
        /// </summary>
        private static double ComputeWeightedMean(IEnumerable<EventOccurrence> occurrences)
        {
            // Materialised to an array so the count check and the averaging enumerate the source
            // only once.
            var occ = occurrences.Where(oc => oc.StartTime != oc.EndTime).ToArray();
            if (occ.Count() == 1)
            {
                // With one weighted occurrence the mean equals its value, e.g. a quantification of
                // 7.5 gives 7.5.
                return occ[0].Quantification;
            }
            else
            {
                return occ.Any() ? occ.WeightedAverage() : 0;
            }
        }

        #endregion

        /// <summary>
        /// Wraps a delegate so each shared static instance can expose it through
        /// IEventQuantificationMethod.
        /// </summary>
        private sealed class StandardEventQuantificationMethod : IEventQuantificationMethod
        {
            #region Fields

            private readonly Func<IEnumerable<EventOccurrence>, double> method;

            #endregion


            #region Constructors

            public StandardEventQuantificationMethod(Func<IEnumerable<EventOccurrence>, double> method)
            {
                ValidationHelper.IsNotNull(method, nameof(method));

                this.method = method;
            }

            #endregion

            #region IEventQuantificationMethod implementation

            public double Compute(IEnumerable<EventOccurrence> occurrences)
            {
                // Rejects null items before the delegate runs, so the lambdas can dereference each
                // occurrence directly.
                ValidationHelper.AllItemsAreNotNull(occurrences, nameof(occurrences));

                return method(occurrences);
            }

            #endregion
        }
    }
}
