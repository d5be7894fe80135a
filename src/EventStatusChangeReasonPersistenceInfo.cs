namespace FendaVia.Em2s.Events
{
    /// <summary>
    /// Implements the persistence information about an <see cref="EventStatusChangeReason" />.
    /// </summary>
    internal sealed class EventStatusChangeReasonPersistenceInfo : IEventStatusChangeReasonPersistenceInfo
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EventStatusChangeReasonPersistenceInfo" /> class.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="groupId">The group identifier.</param>
        /// <param name="statusId">The status identifier.</param>
        /// <param name="name">The name.</param>
        /// <param name="order">The order.</param>
        /// <param name="isDeleted">if set to <c>true</c> [is deleted].</param>
        public EventStatusChangeReasonPersistenceInfo(int id, int groupId, byte statusId, string name, int order, bool isDeleted)
        {
            // Only the name is checked. The ids, order and flag are stored exactly as given.
            ValidationHelper.IsNotNullOrWhiteSpace(name, "name");

            Id = id;
            GroupId = groupId;
            Name = name;
            Order = order;
            StatusId = statusId;
            IsDeleted = isDeleted;
        }

        public int GroupId { get; internal set; }

        public int Id { get; internal set; }

        public bool IsDeleted { get; internal set; }

        public string Name { get; internal set; }

        public int Order { get; internal set; }

        public byte StatusId { get; internal set; }
    }
}
