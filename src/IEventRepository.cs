using System.Collections.Generic;

namespace FendaVia.Em2s.Events
{
    /// <summary>
    /// Represents a type that allows to persist events and specific related information.
    /// </summary>
    public interface IEventRepository
    {
        /// <summary>
        /// Returns a collection of events matching the criteria specified by the given <see cref="EventQuery"/>.
        /// </summary>
        /// <param name="query">An object that defines criteria to find matching <see cref="Event"/> objects.</param>
        /// <returns>An array of objects of type <see cref="Event"/>.</returns>        
        IEventPersistenceInfo[] Find(EventQuery query);

        /// <summary>
        /// Returns a collection of events overlapping each other
        /// </summary>
        /// <param name="query">An object that defines criteria to find matching <see cref="Event"/> objects.</param>
        /// <returns>An array of objects of type <see cref="Event"/>.</returns>        
        IReadOnlyList<IOverlappedEventsPersistenceInfo> FindOverlaps(OverlappedEventQuery query);

        /// <summary>
        /// Saves the given event information without logging changes in event change-log.
        /// </summary>
        /// <param name="event">An object that provides the event information to save.</param>
        void Save(IEventPersistenceInfo @event);

        /// <summary>
        /// Logs the specific change of the event to event's change-log with no event object changes. 
        /// </summary>
        /// <param name="event">An event to reflect the change for in change-log without any object values changes.</param>
        /// <param name="entry">Entry to log.</param>
        void LogChange(IEventPersistenceInfo @event, EventChangeLogEntry entry);

        /// <summary>
        /// Returns persistance informaiton for given event's data generator.
        /// </summary>
        /// <param name="dataGeneratorDescription">The event data generator to return the configuration for.</param>
        /// <returns>The persisted configuration of the event data generator.</returns>
        EventDataGeneratorConfigurationInfo GetDataGeneratorConfiguration(EventDataGeneratorSource dataGeneratorDescription);

                                                                          
        /// <summary>
        /// Saves configuration for a given event's data generator.
        /// </summary>
        /// <param name="dataGeneratorDescription">The event data generator to save the configuration for.</param>
        /// <param name="configuration">The configuration to save.</param>
        void SaveDataGeneratorConfiguration(EventDataGeneratorSource dataGeneratorDescription, EventDataGeneratorConfigurationInfo configuration);

        /// <summary>
        /// Returns the <see cref="EventChangeLogEntry"/> entries persisted in event change log within the specified criteria.
        /// </summary>
        /// <param name="eventChangeLogCriteria">An object that defines filtering for the paging collection to return.</param>
        /// <returns>An object of <see cref="Page{EventChangeLogEntry}" /> type that contains a collection of change log entries that match the specified criteria.</returns>
        Page<EventChangeLogEntry> FindChangeLogEntries(EventChangeLogCriteria eventChangeLogCriteria);

        /// <summary>
        /// Deletes an event from data source.
        /// </summary>
        /// <param name="event">An object that provides an <see cref="Event"/> to delete.</param>
        void Delete(IEventPersistenceInfo @event);

        /// <summary>
        /// Persists all of the saved changes for events.
        /// </summary>
        void SaveChanges();
    }
}
