using System;
using System.Collections.Generic;
using System.Linq;

namespace FendaVia.Em2s.Events
{
    /// <summary>
    /// Represents the changes made to an event.
    /// </summary>
    internal sealed class EventSaveChanges
    {
        #region Private fields
        private readonly HashSet<EventOccurrence> updatedOccurrences;
        private readonly HashSet<EventOccurrence> deletedOccurrences;
        private readonly HashSet<EventOccurrence> addedOccurrences;
        private readonly Event @event;
        private readonly HashSet<Event> eventToMerge;
        private readonly Double oldQuantification;
        private readonly Boolean isNewEvent;
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="EventSaveChanges"/> class.
        /// </summary>
        /// <param name="event">The event to save</param>
        public EventSaveChanges(Event @event)
            : this(@event, @event.Quantification)
        {
            ValidationHelper.IsNotNull(@event, "event");
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EventSaveChanges"/> class.
        /// </summary>
        /// <param name="event">The event to save</param>
        /// <param name="oldQuantification">The previous event quantification</param>
        public EventSaveChanges(Event @event, Double oldQuantification)
        {
            ValidationHelper.IsNotNull(@event, "event");
            this.@event = @event;
            this.eventToMerge = new HashSet<Event>();
            this.oldQuantification = oldQuantification;

            this.updatedOccurrences = new HashSet<EventOccurrence>();
            this.deletedOccurrences = new HashSet<EventOccurrence>();
            this.addedOccurrences = new HashSet<EventOccurrence>();
            // An Id of 0 means the event has not been stored yet, so it is saved as new.
            if (@event.Id == 0)
            {
                this.isNewEvent = true;
            }
            else
            {
                this.isNewEvent = false;
            }
        }

        /// <summary>
        /// Gets the event.
        /// </summary>
        public Event Event
        {
            get { return this.@event; }
        }

        /// <summary>
        /// Gets the old quantification  that has previously been computed.
        /// </summary>
        public Double OldQuantification
        {
            get { return this.oldQuantification; }
        }

        /// <summary>
        /// Gets a value indicating is current event is new
        /// </summary>
        public Boolean IsNewEvent
        {
            get { return this.isNewEvent; }
        } 

        /// <summary>
        /// Gets the events to merge.
        /// </summary>
        public IReadOnlyList<Event> EventToMerge
        {
            // Each getter copies its set into a new list, so callers get a snapshot whose order
            // follows the HashSet, not the order of the calls.
            get { return this.eventToMerge.ToList(); }
        }

        /// <summary>
        /// Gets the occurrences updated.
        /// </summary>
        public IReadOnlyList<EventOccurrence> UpdatedOccurrences
        {
            get { return this.updatedOccurrences.ToList(); }
        }

        /// <summary>
        /// Gets the occurrences deleted.
        /// </summary>
        public IReadOnlyList<EventOccurrence> DeletedOccurrences
        {
            get { return this.deletedOccurrences.ToList(); }
        }

        /// <summary>
        /// Gets the occurrences added.
        /// </summary>
        public IReadOnlyList<EventOccurrence> AddedOccurrences
        {
            get { return this.addedOccurrences.ToList(); }
        }

        /// <summary>
        /// Gets or sets a value indicating if the quantification has changed;
        /// as computed until now by the user.
        /// </summary>
        public Boolean QuantificationHasChanged { get; set; }

        /// <summary>
        /// Marks the specified event to be merged
        /// </summary>
        /// <param name="event">The event</param>
        public void AddEventToMerge(Event @event)
        {
            ValidationHelper.IsNotNull(@event, "event");
            this.eventToMerge.Add(@event);
        }

        /// <summary>
        /// Marks the specified occurrence to be updated.
        /// </summary>
        /// <param name="occurrence">The occurrence.</param>
        public void UpdateOccurrence(EventOccurrence occurrence)
        {
            ValidationHelper.IsNotNull(occurrence, "occurrence");
            ValidationHelper.IsNotNull(occurrence.Event, "Event");
            // An occurrence added in this same change set stays only an addition, since it is
            // written in full anyway. Updates made before AddOccurrence are not removed, though.
            if (!this.addedOccurrences.Contains(occurrence))
            {
                this.updatedOccurrences.Add(occurrence);
            }
        }

        /// <summary>
        /// Marks the specified occurrence to be added.
        /// </summary>
        /// <param name="occurrence">The occurrence.</param>
        public void AddOccurrence(EventOccurrence occurrence)
        {
            ValidationHelper.IsNotNull(occurrence, "occurrence");
            // Only occurrences attached to an event can be recorded in any of the three sets.
            ValidationHelper.IsNotNull(occurrence.Event, "Event");
            this.addedOccurrences.Add(occurrence);
        }

        /// <summary>
        /// Marks the specified occurrence to be deleted.
        /// </summary>
        /// <param name="occurrence">The occurrence.</param>
        public void DeleteOccurrence(EventOccurrence occurrence)
        {
            ValidationHelper.IsNotNull(occurrence, "occurrence");
            ValidationHelper.IsNotNull(occurrence.Event, "Event");
            this.deletedOccurrences.Add(occurrence);
        }
    }
}
