namespace FendaVia.Em2s.Events
{
    /// <summary>
    /// Defines the search criteria to be used to search for event status change reasons.
    /// </summary>
    public class EventStatusChangeReasonCriteria
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EventStatusChangeReasonCriteria" /> class.
        /// </summary>
        public EventStatusChangeReasonCriteria() {}

        /// <summary>
        /// Gets or sets the group identifier.
        /// </summary>
        /// <value>
        /// The group identifier.
        /// </value>
        public int? GroupId { get; set; }

        /// <summary>
        /// Gets or sets the change reason identifier.
        /// </summary>
        /// <value>
        /// The change reason identifier.
        /// </value>
        public int? Id { get; set; }

        /// <summary>
        /// Gets or sets the flag indicating whether to include deleted change reasons or not.
        /// </summary>
        /// <value>
        /// The flag indicating whether to include deleted change reasons or not.
        /// </value>
        public bool? IsDeleted { get; set; }

        /// <summary>
        /// Gets or sets the status identifier.
        /// </summary>
        /// <value>
        /// The status identifier.
        /// </value>
        public byte? StatusId { get; set; }
    }
}
