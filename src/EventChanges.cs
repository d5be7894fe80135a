namespace FendaVia.Em2s.Events
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics.Contracts;
	using System.Linq;

	/// <summary>
	/// Represents the set of all the changes that have to be saved in an Sql database for <see cref="Event"/>s.
	/// </summary>
	internal sealed class EventChanges
	{
		private readonly HashSet<Event> eventToDelete;
		private readonly Dictionary<Event, EventSaveChanges> eventToSave;

		/// <summary>
		/// Initializes a new instance of the <see cref="EventChanges"/> class.
		/// </summary>
		public EventChanges()
		{
			this.eventToSave = new Dictionary<Event, EventSaveChanges>();
			this.eventToDelete = new HashSet<Event>();
		}

		/// <summary>
		/// Gets a copy of all the event to delete.
		/// </summary>
		/// <returns>A (non-<c>null</c> possibly empty) list.</returns>
		public IReadOnlyList<Event> EventToDelete
		{
			// A snapshot list is returned, so callers may register changes while iterating it.
			get { return this.eventToDelete.ToList(); }
		}

		/// <summary>
		/// Gets a copy of all the event to save.
		/// </summary>
		/// <returns>A (non-<c>null</c> possibly empty) list.</returns>
		public IReadOnlyList<EventSaveChanges> EventToSave
		{
			get { return this.eventToSave.Select(e => e.Value).ToList(); }
		}

		/// <summary>
		/// Registers a <see cref="Event"/> to be updated. It will be added to the set of <see cref="Event"/> to
		/// save if it hasn't been registered before.
		/// </summary>
		/// <param name="occurrence">The <see cref="EventOccurrence"/> to be updated.</param>
		public void UpdateOccurrence(EventOccurrence occurrence)
		{
			ValidationHelper.IsNotNull(occurrence, nameof(occurrence));
			ValidationHelper.IsNotNull(occurrence.Event, nameof(Event));

			var eventToSave = this.Register(occurrence.Event);
			eventToSave.UpdateOccurrence(occurrence);
		}

		/// <summary>
		/// Registers a new occurrence.
		/// </summary>
		/// <param name="occurrence">The new occurrence.</param>
		public void AddOccurrence(EventOccurrence occurrence)
		{
			ValidationHelper.IsNotNull(occurrence, nameof(occurrence));
			ValidationHelper.IsNotNull(occurrence.Event, nameof(Event));

			var eventToSave = this.Register(occurrence.Event);
			eventToSave.AddOccurrence(occurrence);
		}

		/// <summary>
		/// Registers an occurrence to be deleted (the event itself isn't saved).
		/// </summary>
		/// <param name="occurrence">The occurrence to be deleted.</param>
		public void DeleteOccurrence(EventOccurrence occurrence)
		{
			ValidationHelper.IsNotNull(occurrence, nameof(occurrence));
			ValidationHelper.IsNotNull(occurrence.Event, nameof(Event));

			var eventToSave = this.Register(occurrence.Event);
			eventToSave.DeleteOccurrence(occurrence);
		}

		/// <summary>
		/// Registers an event to be deleted (the event itself isn't saved).
		/// </summary>
		/// <param name="event">The event.</param>
		public void DeleteEvent(Event @event)
		{
			ValidationHelper.IsNotNull(@event, nameof(@event));

			// A deleted event drops any pending save registration.
			if (this.eventToSave.ContainsKey(@event))
			{
				this.eventToSave.Remove(@event);
			}

			// An event already scheduled to disappear through a merge is not deleted a second
			// time.
			if (!this.EventToSave.SelectMany(z => z.EventToMerge).Contains(@event))
			{
				this.eventToDelete.Add(@event);
			}
		}

		/// <summary>
		/// Registers a new event.
		/// </summary>
		/// <param name="event">The event.</param>
		public void AddNewEvent(Event @event)
		{
			ValidationHelper.IsNotNull(@event, nameof(@event));
			// Only unsaved events with Id 0 are accepted as new.
			Contract.Requires(@event.Id == 0);

			this.Register(@event);
		}

		/// <summary>
		/// Indicates that an event must be merged with another event.
		/// </summary>
		/// <param name="event">The master event that will remain in database.</param>
		/// <param name="eventToMerge">The event that will disappear once merged.</param>
		public void RegisterEventToMerge(Event @event, Event eventToMerge)
		{
			ContractReboot.Requires<ArgumentException>(@event.Occurrences.All(occurrence => occurrence != null));
			// The merged event must have no occurrences left, so they must be moved to the master
			// first.
			ContractReboot.Requires<ArgumentException>(eventToMerge.Occurrences.Count == 0);
			ValidationHelper.IsNotNull(@event, nameof(@event));
			ValidationHelper.IsNotNull(eventToMerge, nameof(eventToMerge));

			EventSaveChanges eventSaveChanges = this.Register(@event);

			// The merged event loses its own pending save; its fate is carried by the master's
			// merge list.
			if (this.eventToSave.ContainsKey(eventToMerge))
			{
				this.eventToSave.Remove(eventToMerge);
			}

			eventSaveChanges.AddEventToMerge(eventToMerge);
		}

		/// <summary>
		/// Registers an event for which quantification has changed.
		/// </summary>
		/// <param name="event">The event.</param>
		/// <param name="oldQuantification">The old quantification.</param>
		public void RegisterQuantifiationChange(Event @event, double oldQuantification)
		{
			ValidationHelper.IsNotNull(@event, nameof(@event));
			// A quantification change only applies to an event already saved with a non-zero Id.
			Contract.Requires(@event.Id != 0);

			// The old quantification is stored only when the event is first registered; later
			// calls keep the earliest value.
			EventSaveChanges eventSaveChanges = this.Register(@event, oldQuantification);
			eventSaveChanges.QuantificationHasChanged = true;
		}

		private EventSaveChanges Register(Event @event, double oldQuantification)
		{
			EventSaveChanges eventSaveChanges;
			this.eventToSave.TryGetValue(@event, out eventSaveChanges);

			if (eventSaveChanges == null)
			{
				eventSaveChanges = new EventSaveChanges(@event, oldQuantification);
				this.eventToSave.Add(@event, eventSaveChanges);
			}

			return eventSaveChanges;
		}

		private EventSaveChanges Register(Event @event)
		{
			// Without an explicit old value the event's current quantification is recorded, so no
			// change is implied.
			return this.Register(@event, @event.Quantification);
		}
	}
}
