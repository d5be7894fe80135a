using System;
using System.Collections.Generic;

namespace FendaVia.Em2s.Events
{
    /// <summary>
    /// Represents a class that provides methods to work with events.
    /// </summary>
    /// <remarks>Classes implementing this interface within the EM2S codebase depend on
    /// <see cref="IEventRepository" /> that should be provided when instantiating a class.</remarks>
    public interface IEventManager
    {
        /// <summary>
        /// Finds and returns the filtered collection of events.
        /// </summary>
        /// <param name="query">An object that describes query conditions to filter returned events.</param>
        /// <returns>The collection of <see cref="Event" /> found according to the <see paramref="query" />.</returns>
        /// <exception cref="ArgumentNullException">Parameter <paramref name="query" /> is <see langword="null" />.</exception>
        Event[] Find(EventQuery query);

        /// <summary>
        /// Finds overlapping events for each matching event in the criteria.
        /// </summary>
        /// <param name="query">The query.</param>
        /// <returns></returns>
        OverlappedEvents[] FindOverlaps(OverlappedEventQuery query);

        /// <summary>
        /// Changes the status of an <see cref="Event" />.
        /// </summary>
        /// <param name="event">The event whose status should be changed.</param>
        /// <param name="changeInfo">An object with necessary information about status change.</param>
        /// <exception cref="ArgumentNullException"><para>Parameter <paramref name="event" /> is <see langword="null" />.</para>
        /// <para> -or- </para><para>Parameter <paramref name="changeInfo" /> is <see langword="null" />.</para></exception>
        /// <exception cref="EventStatusChangeException">The status change operation failed.</exception>
        void ChangeStatus(Event @event, EventStatusChangeInfo changeInfo);
        
        /// <summary>
        /// Updates an <see cref="Event" />.
        /// </summary>
        /// <param name="event">The event whose change reason is updated.</param>
        /// <param name="changeReasonInfo">An object with necessary information about change to change reason.</param>
        /// <exception cref="ArgumentNullException"><para>Parameter <paramref name="event" /> is <see langword="null" />.</para>
        /// <para> -or- </para><para>Parameter <paramref name="changeReasonInfo" /> is <see langword="null" />.</para></exception>
        /// <exception cref="EventStatusChangeException">The change reason operation failed.</exception>
        void UpdateStatusChangeReason(Event @event, UpdateEventStatusChangeReasonInfo changeReasonInfo);

        /// <summary>
        /// Computes events according to the given options.
        /// </summary>
        /// <param name="options">An object that defines how the events are computed.</param>
        /// <returns>The results of the event computation.</returns>
        EventComputationResults Compute(EventComputeOptions options);

        /// <summary>
        /// Returns a paging collection of history entries that belong to an event.
        /// </summary>
        /// <param name="event">An event to find history entries for.</param>
        /// <param name="criteria">The criteria for returned history entries.</param>
        /// <returns>
        ///   <para>An object of <see cref="Page{Event}" /> type that contains a collection of <see cref="EventHistoryEntry" /> history entries
        /// that belong to the given event and match the specified criteria.</para>
        /// </returns>
        /// <exception cref="ArgumentNullException"><para>Parameter <paramref name="event" /> is <see langword="null" />.</para>
        /// -or- <para>Parameter <paramref name="criteria" /> is <see langword="null" />.</para> </exception>
        [Obsolete("Dot not use. Use the GetChangeLogEntries() method")]
        Page<EventHistoryEntry> GetHistory(Event @event, EventHistoryCriteria criteria);
        
        /// <summary>
        /// Returns a paging collection of change log entries within some criteria.
        /// </summary>
        /// <param name="criteria">An object that defines filtering for the collection to paginate.</param>
        /// <returns>An object of <see cref="Page{Event}" /> type that contains a collection of <see cref="EventChangeLogEntry" /> history entries that match the specified criteria.</returns>
        Page<EventChangeLogEntry> GetChangeLogEntries(EventChangeLogCriteria criteria);

        /// <summary>
        /// Adds a User comment to the event change-log.
        /// </summary>
        /// <param name="event">An event to assign the comment to.</param>
        /// <param name="userComment">The comment to be added by a user.</param>
        /// <exception cref="ArgumentNullException"><para>Parameter <paramref name="event" /> is <see langword="null" />.</para>
        /// -or- <para>Parameter <paramref name="userComment" /> is <see langword="null" />.</para> </exception>
        void AddUserComment(Event @event, EventUserComment userComment);

        /// <summary>
        /// Factory method that returns a workflow definition governing the status change operations of a particular event.
        /// Different events may be associated with different workflow definitions.
        /// </summary>
        /// <param name="definition">An object that describes the status workflow schema. The definition can be null in which case a default Status Workflow defiinition is constructed.</param>
        /// <returns></returns>
        EventStatusWorkflowDefinition GetEventStatusWorkflowDefinition(EventDefinition definition);

        /// <summary>
        /// Returns a collection of event status change reason groups.
        /// </summary>
        /// <param name="criteria">The criteria the returned change reason groups must match.</param>
        /// <returns>A collection of change reason groups matching the criteria.</returns>
        IReadOnlyCollection<EventStatusChangeReasonGroup> FindStatusChangeReasonGroups(EventStatusChangeReasonGroupCriteria criteria);
    }
}
