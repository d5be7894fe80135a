namespace FendaVia.Em2s.Events
{
    /// <summary>
    /// Represents the event status change reason.
    /// </summary>
    public sealed class EventStatusChangeReason
    {
        private readonly int id;
        private readonly LocalizableString name;

        /// <summary>
        /// Initializes a new instance of the <see cref="EventStatusChangeReason" /> class.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="name">The change reason name.</param>
        /// <param name="order">The order in which the change reason will appear.</param>
        public EventStatusChangeReason(int id, LocalizableString name, int order) : this(id, name, order, false)
        {
            ValidationHelper.IsGreaterOrEqualThan(id, 0);
            ValidationHelper.IsNotNullOrWhiteSpace(name, "name");
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EventStatusChangeReason" /> class.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="name">The change reason name.</param>
        /// <param name="order">The order in which the change reason will appear.</param>
        /// <param name="isDeleted">Whether the change reason should be flagged as deleted or not.</param>
        public EventStatusChangeReason(int id, LocalizableString name, int order, bool isDeleted)
        {
            // Only id and name are validated. Order may be any int, including negative values.
            ValidationHelper.IsGreaterOrEqualThan(id, 0);
            ValidationHelper.IsNotNullOrWhiteSpace(name, "name");

            this.id = id;
            this.name = name;
            Order = order;
            IsDeleted = isDeleted;
        }

        /// <summary>
        /// Gets the change reason identifier.
        /// </summary>
        /// <value>
        /// The change reason identifier.
        /// </value>
        public int Id
        {
            get { return id; }
        }

        /// <summary>
        /// Gets the change reason name.
        /// </summary>
        /// <value>
        /// The change reason name.
        /// </value>
        public LocalizableString Name
        {
            get { return name; }
        }

        /// <summary>
        /// Gets the order in which to display this change reason.
        /// </summary>
        /// <value>
        /// The order.
        /// </value>
        public int Order { get; }

        /// <summary>
        /// Gets the flag indicating if this change reason is deleted or not.
        /// </summary>
        /// <value>
        /// The flag indicating if this change reason is deleted or not.
        /// </value>
        public bool IsDeleted { get; }

        /// <summary>
        /// Converts this change reason to string.
        /// </summary>
        /// <returns>The change reason name.</returns>
        public override string ToString()
        {
            return Name.ToString();
        }
    }
}
