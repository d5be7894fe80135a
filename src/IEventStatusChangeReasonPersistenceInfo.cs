namespace FendaVia.Em2s.Events
{
    /// <summary>
    /// Persisted shape of a status change reason. Deleted reasons stay stored and are only flagged
    /// by IsDeleted.
    /// </summary>
    public interface IEventStatusChangeReasonPersistenceInfo
    {
        /// <summary>
        /// Gets the id of the group which this reason should be displayed under.
        /// </summary>
        int GroupId { get;  }

        /// <summary>
        /// Gets the unique id of the reason in the database.
        /// </summary>
        int Id { get; }

        /// <summary>
        /// Gets the flag that indicates whether the change reason has been deleted.
        /// </summary>
        bool IsDeleted { get; }

        /// <summary>
        /// Gets the name of this reason.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets order (rank) of the reason in the group
        /// </summary>
        int Order { get; }

        /// <summary>
        /// Gets the id of the status for which this reason should be used when it has been selected.
        /// </summary>
        byte StatusId { get; }
    }
}
