using System.Collections.Generic;

namespace FendaVia.Em2s.Events
{
    /// <summary>
    /// Manages status change reason groups: finding them by criteria and saving them.
    /// </summary>
    public interface IEventStatusChangeReasonManager
    {
        /// <summary>
        /// Returns a collection of event status change reason groups.
        /// </summary>
        /// <param name="criteria">The criteria the returned change reason groups must match.</param>
        /// <returns>A collection of change reason groups matching the criteria.</returns>
        IReadOnlyCollection<EventStatusChangeReasonGroup> FindStatusChangeReasonGroups(EventStatusChangeReasonGroupCriteria criteria);

        /// <summary>
        /// Save the provided status change reason groupss
        /// </summary>
        /// <param name="changeReasonGroups">The change reason groups to be saved into the database</param>
        void SaveStatusChangeReasonGroups(IReadOnlyCollection<EventStatusChangeReasonGroup> changeReasonGroups);
    }
}
