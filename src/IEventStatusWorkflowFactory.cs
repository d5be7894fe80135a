using System;

namespace FendaVia.Em2s.Events
{
    /// <summary>
    /// Represents a factory that creates event status workflow that can work on <see cref="Event" /> object.
    /// </summary>
    public interface IEventStatusWorkflowFactory
    {
        /// <summary>
        /// Configures and returns an object specifying the state transitions allowed to a particular type of objects.
        /// </summary>
        [Obsolete("Do not use. Use the IEventStatusWorkflowFactory.GetWorkflowDefinition(EventDefinition) method instead.")]
        EventStatusWorkflowDefinition WorkflowDefinition { get; }

        /// <summary>
        /// Creates an object of type <see cref="EventStatusWorkflowBase"/> for a particular event to manage its status workflow.
        /// </summary>
        /// <param name="eventDefinition">The definition of an event whose status workflow is being managed.</param>
        /// <param name="initialStatus">The initial status of the event to work with.</param>
        /// <returns>An object of <see cref="EventStatusWorkflowBase"/> that represents a status workflow for a particular event.</returns>
        EventStatusWorkflowBase Create(EventDefinition eventDefinition, EventStatus initialStatus);

        /// <summary>
        /// Configures and returns an object specifying the state transitions allowed to a particular type of objects.
        /// </summary>
        /// <returns>EventStatusWorkflowDefinition object.</returns>
        EventStatusWorkflowDefinition GetWorkflowDefinition(EventDefinition eventDefinition);
    }
}
