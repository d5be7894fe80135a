using System.Collections.Generic;

namespace FendaVia.Em2s.Events
{
    /// <summary>
    /// Represents change reasons for a particular event status.
    /// </summary>
    public sealed class EventStatusChangeReasonStatus
    {
        private readonly IReadOnlyCollection<EventStatusChangeReason> reasons;
        private readonly EventStatus status;

        /// <summary>
        /// Initializes a new instance of the <see cref="EventStatusChangeReasonStatus" /> class.
        /// </summary>
        /// <param name="status">The event status.</param>
        /// <param name="reasons">The change reasons.</param>
        public EventStatusChangeReasonStatus(EventStatus status, IReadOnlyCollection<EventStatusChangeReason> reasons)
        {
            ValidationHelper.IsNotNull(status, "status");
            // The reasons collection is kept by reference and not copied.
            ValidationHelper.AllItemsAreNotNull(reasons, "reasons");

            this.status = status;
            this.reasons = reasons;
        }

        /// <summary>
        /// Gets the reasons of the associated status.
        /// </summary>
        /// <value>
        /// The reasons.
        /// </value>
        public IReadOnlyCollection<EventStatusChangeReason> Reasons
        {
            get { return reasons; }
        }

        /// <summary>
        /// Gets the event status.
        /// </summary>
        /// <value>
        /// The status.
        /// </value>
        public EventStatus Status
        {
            get { return status; }
        }
    }
}
