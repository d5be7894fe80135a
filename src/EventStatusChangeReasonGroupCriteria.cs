namespace FendaVia.Em2s.Events
{
    /// <summary>
    /// Defines the search criteria to be used to search for event status change reason groups.
    /// </summary>
    public sealed class EventStatusChangeReasonGroupCriteria
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EventStatusChangeReasonGroupCriteria" /> class.
        /// </summary>
        public EventStatusChangeReasonGroupCriteria() {}

        /// <summary>
        /// Gets or sets the group identifier.
        /// </summary>
        /// <value>
        /// The group identifier.
        /// </value>
        public int? GroupId { get; set; }

        /// <summary>
        /// Gets or sets the flag indicating whether to include deleted change reasons or not.
        /// </summary>
        /// <value>
        /// The flag indicating whether to include deleted change reasons or not.
        /// </value>
        public bool? IsDeleted { get; set; }
    }
}
