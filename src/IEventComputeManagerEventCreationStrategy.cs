namespace FendaVia.Em2s.Events
{
    /// <summary>
    /// Defines a method that controls whether a <see cref="EventComputeManager" /> object should
    /// create a new event or not based on the currently available events and details
    /// of new ones to create.
    /// </summary>
    public interface IEventComputeManagerEventCreationStrategy
    {
        /// <summary>
        /// Determines whether a <see cref="EventComputeManager" /> object should create a new event or not
        /// taking into account the given event that is about to be created and the currently already available
        /// computed events.
        /// </summary>
        /// <param name="currentEvent">The object that describes the event that is about
        /// to be created by a <see cref="EventComputeManager" /> object.</param>
        /// <param name="newOccurrenceStartTime">The start time of the new occurrence of the event
        /// for which this method have to return the decision about its creation or not.</param>
        bool ShouldCreateNewEvent(Event currentEvent, System.DateTime newOccurrenceStartTime);
    }
}
