using System;

namespace FendaVia.Em2s.Events
{
    /// <summary>
    /// Implements the basic functionalities of an Event Status Workflow.
    /// </summary>
    public abstract class EventStatusWorkflowBase
    {
        #region Fields

        private Event @event;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the event.
        /// </summary>
        /// <value>
        /// The event.
        /// </value>
        /// <exception cref="System.InvalidOperationException">Cannot change the event of an EventStatusWorkflow that is already attached to a specific Event.</exception>
        public Event Event
        {
            get { return @event; }
            internal set
            {
                ValidationHelper.IsNotNull(value, "value");
                // Once set, the event can be assigned only a single time. A second assignment
                // throws even when it is the same event, and null is rejected.
                if (@event != null)
                {
                    throw new InvalidOperationException(StringHelper.FormatCurrentCulture(EventsResources.UnableChangeEventOfWorkflowStatus, @event.Id));
                }

                @event = value;
            }
        }

        /// <summary>
        /// Gets the current event status.
        /// </summary>
        /// <value>
        /// The current status.
        /// </value>
        public abstract EventStatus CurrentStatus { get; }

        #endregion

        #region Methods

        /// <summary>
        /// Changes the status to one of the next possible allowed by the status workflow.
        /// </summary>
        /// <param name="changeInfo">The event status change info.</param>
        public abstract void ChangeStatus(EventStatusChangeInfo changeInfo);

        /// <summary>
        /// Gets the next possible transitions for the current <see cref="Event" />.
        /// </summary>
        /// <returns>A collection of <see cref="EventStatus" />.</returns>
        public abstract EventStatus[] GetNextPossibleTransitions();

        /// <summary>
        /// Resets this instance to the initial <see cref="CurrentStatus" />.
        /// </summary>
        public abstract void Reset();

        /// <summary>
        /// Initializes a new instance of the <see cref="EventStatusWorkflowBase" /> class.
        /// </summary>
        protected EventStatusWorkflowBase() {}

        #endregion
    }
}
