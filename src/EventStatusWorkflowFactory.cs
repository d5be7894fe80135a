using System;

namespace FendaVia.Em2s.Events
{
    /// <summary>
    /// Creates the status workflows of events from a single <see cref="EventStatusWorkflowDefinition" />.
    /// </summary>
    public sealed class EventStatusWorkflowFactory : IEventStatusWorkflowFactory
    {
        #region Fields

        private readonly EventStatusWorkflowDefinition definition;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="EventStatusWorkflowFactory" /> class.
        /// </summary>
        /// <param name="definition">The workflow definition shared by every event.</param>
        public EventStatusWorkflowFactory(EventStatusWorkflowDefinition definition)
        {
            ValidationHelper.IsNotNull(definition, nameof(definition));

            this.definition = definition;
        }

        #endregion

        #region IEventStatusWorkflowFactory

        /// <summary>
        /// Gets the workflow definition.
        /// </summary>
        [Obsolete("Do not use. Use the IEventStatusWorkflowFactory.GetWorkflowDefinition(EventDefinition) method instead.")]
        public EventStatusWorkflowDefinition WorkflowDefinition
        {
            get { return definition; }
        }

        /// <summary>
        /// Creates a workflow at <paramref name="initialStatus" />, or at the definition's initial status when it is null.
        /// </summary>
        public EventStatusWorkflowBase Create(EventDefinition eventDefinition, EventStatus initialStatus)
        {
            return new EventStatusWorkflow(definition, initialStatus ?? definition.InitialStatus);
        }

        /// <summary>
        /// Returns the workflow definition.
        /// </summary>
        public EventStatusWorkflowDefinition GetWorkflowDefinition(EventDefinition eventDefinition)
        {
            return definition;
        }

        #endregion
    }
}
