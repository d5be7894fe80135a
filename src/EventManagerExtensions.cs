using System;
using System.Collections.Generic;
using System.Linq;

namespace FendaVia.Em2s.Events
{
    /// <summary>
    /// Provides extension method for <see cref="IEventManager"/>
    /// </summary>
    public static class EventManagerExtensions
    {
        /// <summary>
        /// Gets an event which has the specified <paramref name="id"/>.
        /// </summary>
        /// <param name="manager">The manager.</param>
        /// <param name="id">The identifier</param>
        /// <returns>The event which has the specified <paramref name="id"/> or null is no one an event match the specified <paramref name="id"/>.</returns>
        public static Event Get(this IEventManager manager, Int32 id)
        {
            ValidationHelper.IsNotNull(manager, "manager");
            // Ids are only filtered on, so at most one event is expected; SingleOrDefault throws
            // if the query returns more than one.
            ValidationHelper.IsValidId(id, "id");

            var query = new EventQuery();
            query.Ids.Add(id);
            return manager.Find(query).SingleOrDefault();
        }

        /// <summary>
        /// Allows to change a group of events by their status with a reason.
        /// </summary>
        /// <param name="manager">The manager.</param>
        /// <param name="query">The query.</param>
        /// <param name="changeStatus">The changes to apply.</param>
        public static void ChangeStatus(this IEventManager manager, EventQuery query, EventStatusChangeInfo changeStatus)
        {
            ValidationHelper.IsNotNull(manager, "manager");
            ValidationHelper.IsNotNull(query, "query");
            ValidationHelper.IsNotNull(changeStatus, "changeStatus");
            // Each matching event is changed in turn; if one change throws, the events before it
            // stay changed and the rest are not processed.
            foreach (Event eventItem in manager.Find(query))
            {
                manager.ChangeStatus(eventItem, changeStatus);
            }
        }

        /// <summary>
        /// Gets the event reasons which has the specified id.
        /// </summary>
        /// <param name="manager">The event manager</param>
        /// <param name="id">The reason id</param>
        /// <returns>The reason if exist, null otherwise.</returns>
        public static EventStatusChangeReason GetEventStatusChangeReason(this IEventManager manager, Int32 id)
        {
            ValidationHelper.IsNotNull(manager, "manager");
            ValidationHelper.IsValidId(id, "id");

            var criteria = new EventStatusChangeReasonGroupCriteria();
            // Loads every reason group and searches them in memory; SingleOrDefault throws if two
            // reasons share the id.
            return manager.FindStatusChangeReasonGroups(criteria).SelectMany(group => group.Statuses).SelectMany(status => status.Reasons).SingleOrDefault(reason => reason.Id == id);
        }

        /// <summary>
        /// Gets the event status change reason group for the specified <paramref name="definition"/>.
        /// </summary>
        /// <param name="manager">The event manager.</param>
        /// <param name="definition">The Reason Group Definition</param>
        /// <returns>The group according to its id; otherwise null.</returns>
        public static EventStatusChangeReasonGroup GetEventStatusChangeReasonGroup(this IEventManager manager, EventStatusChangeReasonGroupDefinition definition)
        {
            ValidationHelper.IsNotNull(manager, "manager");
            ValidationHelper.IsNotNull(definition, "definition");

            var criteria = new EventStatusChangeReasonGroupCriteria();
            criteria.GroupId = definition.Id;
            return manager.FindStatusChangeReasonGroups(criteria).SingleOrDefault();
        }

        /// <summary>
        /// Gets the event status change reasons which relates to the specified <paramref name="eventStatus"/>.
        /// </summary>
        /// <param name="manager">The event manager.</param>
        /// <param name="definition">The Reason Group Definition</param>
        /// <param name="eventStatus">The Event status</param>
        /// <returns>The Reasons; otherwise empty.</returns>
        public static IReadOnlyCollection<EventStatusChangeReason> GetEventStatusChangeReasons(this IEventManager manager, EventStatusChangeReasonGroupDefinition definition, EventStatus eventStatus)
        {
            ValidationHelper.IsNotNull(manager, "manager");
            ValidationHelper.IsNotNull(definition, "definition");
            ValidationHelper.IsNotNull(eventStatus, "eventStatus");

            var group = GetEventStatusChangeReasonGroup(manager, definition);
            if (group == null)
            {
                // A missing group or status yields an empty array rather than null, so callers can
                // enumerate without checks.
                return new EventStatusChangeReason[0];
            }

            var status = group.Statuses.SingleOrDefault(s => s.Status == eventStatus);
            if (status == null)
            {
                return new EventStatusChangeReason[0];
            }

            return status.Reasons;
        }

        /// <summary>
        /// Gets the meta data defining the status workflow of events.
        /// </summary>
        /// <param name="manager">The event manager.</param>
        /// <returns>a EventStatusWorkflowDefinition.</returns>
        [Obsolete("Do not use. Use the IEventManager.GetEventStatusWorkflowDefinition(EventDefinition) method instead.")]
        public static EventStatusWorkflowDefinition GetEventStatusWorkflowDefinition(this IEventManager manager)
        {
            // Passes a null definition and leaves the interface implementation to decide what that
            // means.
            return manager.GetEventStatusWorkflowDefinition(default(EventDefinition));
        }
    }
}
