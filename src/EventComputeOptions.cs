/*
 * Carries the settings of one event computation run: the fixed StartTime..EndTime window and
 * source criteria, plus adjustable strategy, progress reporting, cancellation, comment settings
 * and parallelism. Most setters call CheckObjectState, so they throw InvalidOperationException
 * after the internal Freeze. Freeze also freezes the source criteria, which locks their
 * collections too. GlobalStartTime and GlobalEndTime start equal to the window and have no frozen
 * check, so they can still be changed after Freeze. The compute code reads GlobalEndTime to decide
 * whether a later event may be reused.
 */
using System.Diagnostics.Contracts;
using System.Globalization;
using System.Threading;

namespace FendaVia.Em2s.Events
{
    public sealed class EventComputeOptions
    {
        private readonly DateTime startTime;
        private readonly DateTime endTime;
        private readonly EventComputeOptionsSourcesCriteriaBase sources;
        private EventComputationStrategy strategy;
        private IProgress progress;
        private CultureInfo userCommentUICulture;
        private bool isFrozen;
        private bool shouldResetEventStatus;
        private CancellationToken cancellationToken;
        private bool logEventChangesInUserComment;
        private string commentsUserName;
        private int? maxDegreeOfParallelism;
        private DateTime globalStartTime;
        private DateTime globalEndTime;

        /// <summary>
        /// All times must be UTC whole seconds with startTime &lt;= endTime. Defaults are no
        /// progress, change logging on, culture and user name taken from the current thread and
        /// principal, and the strategy's zero enum value.
        /// </summary>
        public EventComputeOptions(DateTime startTime, DateTime endTime, EventComputeOptionsSourcesCriteriaBase sources)
        {
            ValidationHelper.IsUtcDateTime(startTime, "startTime");
            ValidationHelper.HasNoMillisecond(startTime, "startTime");
            ValidationHelper.IsUtcDateTime(endTime, "endTime");
            ValidationHelper.HasNoMillisecond(endTime, "endTime");
            ContractReboot.Requires<ArgumentOutOfRangeException>(startTime <= endTime);
            ValidationHelper.IsNotNull(sources, "sources");

            this.startTime = startTime;
            this.endTime = endTime;
            progress = FendaVia.Em2s.Progress.None;
            this.sources = sources;
            // Set through the property, which works here because Freeze cannot have been called
            // yet.
            LogEventChangesInUserComment = true;
            userCommentUICulture = Thread.CurrentThread.CurrentUICulture;
            commentsUserName = System.Threading.Thread.CurrentPrincipal.Identity.Name;

            // Parallelism comes from the configuration section when the attribute has a value,
            // otherwise from the ParallelHelper default.
            if (EventsSection.Current.ComputeManager.MaxDegreeOfParallelism.HasValue)
            {
                maxDegreeOfParallelism = EventsSection.Current.ComputeManager.MaxDegreeOfParallelism.Value;
            }
            else
            {
                maxDegreeOfParallelism = ParallelHelper.GetDefaultMaxDegreeOfParallelism();
            }

            globalStartTime = startTime;
            globalEndTime = endTime;
        }

        public EventComputationStrategy Strategy
        {
            get { return strategy; }
            set
            {
                // Values that are not defined members of the enum are rejected before the frozen
                // check.
                ValidationHelper.IsDefined(value, "value");
                CheckObjectState();

                strategy = value;
            }
        }

        public string CommentsUserName
        {
            get { return commentsUserName; }
            set
            {
                ValidationHelper.IsNotNull(value, "value");
                CheckObjectState();

                commentsUserName = value;
            }
        }

        public bool LogEventChangesInUserComment
        {
            get { return logEventChangesInUserComment; }
            set
            {
                CheckObjectState();

                logEventChangesInUserComment = value;
            }
        }

        /// <summary>
        /// Defaults to the default CancellationToken, which is never cancelled.
        /// </summary>
        public CancellationToken CancellationToken
        {
            get { return cancellationToken; }
            set
            {
                CheckObjectState();

                cancellationToken = value;
            }
        }

        public CultureInfo UserCommentUICulture
        {
            get { return userCommentUICulture; }
            set
            {
                ValidationHelper.IsNotNull(value, "value");
                CheckObjectState();

                userCommentUICulture = value;
            }
        }

        public DateTime StartTime { get { return startTime; } }

        public DateTime EndTime { get { return endTime; } }

        public DateTime GlobalStartTime 
        { get { return globalStartTime; } 
          set 
          {
            ValidationHelper.IsUtcDateTime(value, "value");
            ValidationHelper.HasNoMillisecond(value, "value");
            globalStartTime = value;
          }
        }

        public DateTime GlobalEndTime 
        { get { return globalEndTime; } 
          set 
          {
            ValidationHelper.IsUtcDateTime(value, "value");
            ValidationHelper.HasNoMillisecond(value, "value");
            globalEndTime = value;
          }
        }

        public int? MaxDegreeOfParallelism
        {
            get
            {
                return maxDegreeOfParallelism;
            }
            set
            {
                // Null is accepted; a value must be at least 1.
                ContractReboot.Requires<ArgumentOutOfRangeException>(!value.HasValue ||
                                                               value.Value > 0);
                CheckObjectState();
                maxDegreeOfParallelism = value;
            }
        }

        public EventComputeOptionsSourcesCriteriaBase Sources
        {
            get { return sources; }
        }

        public IProgress Progress
        {
            get { return progress; }
            set
            {
                ValidationHelper.IsNotNull(value, "value");
                CheckObjectState();

                progress = value;
            }
        }

        public bool ShouldResetEventStatus
        {
            get
            {
                return shouldResetEventStatus;
            }
            set
            {
                CheckObjectState();
                shouldResetEventStatus = value;
            }
        }

        /// <summary>
        /// One-way: there is no unfreeze, so options must be fully set before code freezes them.
        /// </summary>
        internal void Freeze()
        {
            isFrozen = true;
            sources.Freeze();
        }

        private void CheckObjectState()
        {
            if (isFrozen)
            {
                throw new InvalidOperationException(EventsResources.EventManagerOptionFrozen);
            }
        }
    }
}
