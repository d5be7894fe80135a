/*
 * Converts between the repository's flat change-reason records and a nested view of groups, each
 * holding statuses that each hold their reasons. Finding nests the records by group id, then by
 * status id, and resolves both ids through the static registries of the group definition and
 * status types. Saving flattens that view back into one record per reason. The repository is
 * fetched once, at construction.
 */
using System.Collections.Generic;
using System.Linq;

namespace FendaVia.Em2s.Events
{
    /// <summary>
    /// Implements the <see cref="IEventStatusChangeReasonManager" /> interface.
    /// </summary>
    public sealed class EventStatusChangeReasonManager : IEventStatusChangeReasonManager
    {
        private readonly IEventStatusChangeReasonRepository repository;

        /// <summary>
        /// Initializes a new instance of the <see cref="EventStatusChangeReasonManager" /> class.
        /// </summary>
        /// <param name="application">The Em2s application.</param>
        public EventStatusChangeReasonManager(IApplication application)
        {
            ValidationHelper.IsNotNull(application, "application");

            repository = application.GetService<IEventStatusChangeReasonRepository>();
        }

        /// <inheritdoc />
        public IReadOnlyCollection<EventStatusChangeReasonGroup> FindStatusChangeReasonGroups(EventStatusChangeReasonGroupCriteria criteria)
        {
            ValidationHelper.IsNotNull(criteria, "criteria");

            var result = new List<EventStatusChangeReasonGroup>();
            // Only the deleted flag and group id are passed on; the status id filter is left
            // unset.
            var changeReasonAndGroupSet = repository.FindStatusChangeReasons(new EventStatusChangeReasonCriteria
            {
                IsDeleted = criteria.IsDeleted,
                GroupId   = criteria.GroupId
            });

            // A group appears in the result only if at least one returned reason belongs to it, so
            // an empty record set gives an empty list.
            var reasonsByGroup = changeReasonAndGroupSet.GroupBy(changeReason => changeReason.GroupId);
            foreach (var reasonGroup in reasonsByGroup)
            {
                var statuses = new List<EventStatusChangeReasonStatus>();
                var reasons = reasonGroup.Select(g => g);
                var reasonsByStatus = reasons.GroupBy(reason => reason.StatusId);
                foreach (var reasonsInStatus in reasonsByStatus)
                {
                    // Each record's name becomes a plain, non-resource localizable string;
                    // EventStatus.FromId throws if the record's status id was never registered.
                    statuses.Add(new EventStatusChangeReasonStatus(EventStatus.FromId(reasonsInStatus.Key), reasonsInStatus.Select(reason => new EventStatusChangeReason(reason.Id, LocalizableString.FromString(reason.Name), reason.Order, reason.IsDeleted)).ToArray()));
                }

                // Throws if the group id was never registered, so definitions must be registered
                // before this runs.
                result.Add(new EventStatusChangeReasonGroup(EventStatusChangeReasonGroupDefinition.FromId(reasonGroup.Key), statuses));
            }

            return result;
        }

        /// <inheritdoc />
        public void SaveStatusChangeReasonGroups(IReadOnlyCollection<EventStatusChangeReasonGroup> changeReasonGroups)
        {
            ValidationHelper.AllItemsAreNotNull(changeReasonGroups, "changeReasonGroups");

            var reasonsToSave = new List<EventStatusChangeReasonPersistenceInfo>();
            foreach (var reasonGroup in changeReasonGroups)
            {
                foreach (var reasonsInStatus in reasonGroup.Statuses)
                {
                    foreach (var reason in reasonsInStatus.Reasons)
                    {
                        // For example, one group with two statuses of three reasons each gives six
                        // records, each carrying that group's definition id and its status id.
                        reasonsToSave.Add(new EventStatusChangeReasonPersistenceInfo(reason.Id, reasonGroup.Definition.Id, reasonsInStatus.Status.Id, reason.Name, reason.Order, reason.IsDeleted));
                    }
                }
            }

            repository.SaveStatusChangeReasons(reasonsToSave);
        }
    }
}
