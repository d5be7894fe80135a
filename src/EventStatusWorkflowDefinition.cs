using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace FendaVia.Em2s.Events
{
    /// <summary>
    /// Implements a definition of an <see cref="Event" /> status workflow.
    /// </summary>
    public sealed class EventStatusWorkflowDefinition
    {
        #region Fields

        private ReadOnlyCollection<EventStatusTransition> transitions;
        private readonly EventStatus initialStatus;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="EventStatusWorkflowDefinition" /> class.
        /// </summary>
        /// <param name="initialStatus">The initial status.</param>
        /// <param name="transitions">The transitions.</param>
        /// <exception cref="System.ArgumentException">thrown if transitions refer to two or more identical pairs.</exception>
        public EventStatusWorkflowDefinition(EventStatus initialStatus, IReadOnlyList<EventStatusTransition> transitions)
        {
            ValidationHelper.IsNotNull(initialStatus, "initialStatus");
            ValidationHelper.AllItemsAreNotNull(transitions, "transitions");

            // The duplicate check compares every transition against the whole list, which is
            // O(n²). Pairs are matched by reference equality of the statuses, and the first
            // duplicate found throws.
            foreach (var eventStatusTransaction in transitions)
            {
                if (transitions.Count(current => current.PreviousStatus == eventStatusTransaction.PreviousStatus && current.NextStatus == eventStatusTransaction.NextStatus) > 1)
                {
                    // The reported parameter name does not match the constructor's transitions
                    // parameter.
                    throw new ArgumentException(StringHelper.FormatCurrentCulture(EventsResources.EventStatusWorkflowDefinitionDuplicateTransition, eventStatusTransaction.PreviousStatus.Name, eventStatusTransaction.NextStatus.Name), "eventStatusWorkflowTransitions");
                }
            }

            this.initialStatus = initialStatus;
            this.transitions = transitions.ToReadOnlyCollection();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the initial status.
        /// </summary>
        /// <value>
        /// The initial status.
        /// </value>
        public EventStatus InitialStatus
        {
            get { return initialStatus; }
        }

        /// <summary>
        /// Gets the transitions.
        /// </summary>
        /// <value>
        /// The transitions.
        /// </value>
        [System.Obsolete("Do not use. Use the Transitions property instead.")]
        public ReadOnlyCollection<EventStatusTransition> EventStatusWorkflowTransitions
        {
            get { return transitions; }
        }

        /// <summary>
        /// Gets the transitions.
        /// </summary>
        /// <value>
        /// The transitions.
        /// </value>
        public ReadOnlyCollection<EventStatusTransition> Transitions
        {
            get { return transitions; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gets the next possible event status transitions given the current event status.
        /// </summary>
        /// <param name="eventStatus">The event status.</param>
        /// <returns>The next possible event status transitions.</returns>
        public IReadOnlyCollection<EventStatus> GetNextPossibleStatus(EventStatus eventStatus)
        {
            ValidationHelper.IsNotNull(eventStatus, "eventStatus");

            // Returns an empty array when no transition leaves the given status, for example when
            // it is a final status. It is never null.
            return Transitions.Where(current => current.PreviousStatus == eventStatus).Select(s => s.NextStatus).ToArray();
        }

        #endregion
    }
}
