using System.Collections.Generic;

namespace FendaVia.Em2s.Events
{
    /// <summary>
    /// Represent a logical group of al change reason.
    /// </summary>
    public sealed class EventStatusChangeReasonGroup
    {
        private readonly EventStatusChangeReasonGroupDefinition definition;
        private readonly IReadOnlyCollection<EventStatusChangeReasonStatus> statuses;

        /// <summary>
        /// Initializes a new instance of the <see cref="EventStatusChangeReasonGroup" /> class.
        /// </summary>
        /// <param name="definition">The group definition.</param>
        /// <param name="statuses">The group statuses.</param>
        public EventStatusChangeReasonGroup(EventStatusChangeReasonGroupDefinition definition, IReadOnlyCollection<EventStatusChangeReasonStatus> statuses)
        {
            ValidationHelper.IsNotNull(definition, "definition");
            // The statuses collection is kept by reference, not copied, so later changes the
            // caller makes to the source collection show through Statuses.
            ValidationHelper.AllItemsAreNotNull(statuses, "statuses");

            this.statuses = statuses;
            this.definition = definition;
        }

        /// <summary>
        /// Gets the group definition.
        /// </summary>
        /// <value>
        /// The group definition.
        /// </value>
        public EventStatusChangeReasonGroupDefinition Definition
        {
            get { return definition; }
        }

        /// <summary>
        /// Gets the group statuses.
        /// </summary>
        /// <value>
        /// The group statuses.
        /// </value>
        public IReadOnlyCollection<EventStatusChangeReasonStatus> Statuses
        {
            get { return statuses; }
        }
    }
}
