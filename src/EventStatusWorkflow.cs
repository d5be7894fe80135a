using System;
using System.Linq;

namespace FendaVia.Em2s.Events
{
    /// <summary>
    /// Moves an event through the transitions of an <see cref="EventStatusWorkflowDefinition" />.
    /// </summary>
    public sealed class EventStatusWorkflow : EventStatusWorkflowBase
    {
        #region Fields

        private readonly EventStatusWorkflowDefinition definition;
        private EventStatus currentStatus;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="EventStatusWorkflow" /> class.
        /// </summary>
        /// <param name="definition">The workflow definition.</param>
        /// <param name="currentStatus">The status to start at.</param>
        public EventStatusWorkflow(EventStatusWorkflowDefinition definition, EventStatus currentStatus)
        {
            ValidationHelper.IsNotNull(definition, nameof(definition));
            ValidationHelper.IsNotNull(currentStatus, nameof(currentStatus));

            this.definition = definition;
            this.currentStatus = currentStatus;
        }

        #endregion

        #region EventStatusWorkflowBase

        /// <summary>
        /// Gets the current event status.
        /// </summary>
        public override EventStatus CurrentStatus
        {
            get { return currentStatus; }
        }

        /// <summary>
        /// Moves to the new status of <paramref name="changeInfo" /> when a transition allows it.
        /// </summary>
        /// <exception cref="InvalidChangeEventStatusException">No transition leads from the current status to the new one.</exception>
        public override void ChangeStatus(EventStatusChangeInfo changeInfo)
        {
            ValidationHelper.IsNotNull(changeInfo, nameof(changeInfo));

            if (!GetNextPossibleTransitions().Contains(changeInfo.NewStatus))
            {
                throw new InvalidChangeEventStatusException(EventsResources.InvalidChangeStatus);
            }

            currentStatus = changeInfo.NewStatus;
        }

        /// <summary>
        /// Gets the statuses that the definition's transitions allow from the current status.
        /// </summary>
        public override EventStatus[] GetNextPossibleTransitions()
        {
            return definition.GetNextPossibleStatus(currentStatus).ToArray();
        }

        /// <summary>
        /// Returns to the definition's initial status.
        /// </summary>
        public override void Reset()
        {
            currentStatus = definition.InitialStatus;
        }

        #endregion
    }
}
