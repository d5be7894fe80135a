using System.Collections.Generic;

namespace FendaVia.Em2s.Events
{
    /// <summary>
    /// Persistence contract for status change reasons. Saving treats the given collection as the
    /// full set.
    /// </summary>
    public interface IEventStatusChangeReasonRepository
    {
        /// <summary>
        /// Finds the information about change reasons and return it.
        /// </summary>
        /// <param name="criteria">The object that defines filtering for the paging collection to return.</param>
        /// <returns>A collection containing persistence information objects about change reasons which match the specified criteria.</returns>
        IReadOnlyCollection<IEventStatusChangeReasonPersistenceInfo> FindStatusChangeReasons(EventStatusChangeReasonCriteria criteria);

        /// <summary>
        /// Saves the provided collection of event change reasons.
        /// </summary>
        /// <param name="changeReasons">The collection of change reasons to be saved.</param>
        void SaveStatusChangeReasons(IReadOnlyCollection<IEventStatusChangeReasonPersistenceInfo> changeReasons);
    }
}
