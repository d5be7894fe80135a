namespace FendaVia.Em2s.Events
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Diagnostics.Contracts;
	using System.Linq;

	using JetBrains.Annotations;

	/// <summary>
	/// Represents an event.
	/// </summary>
	public sealed class Event : IEventPersistenceInfo, IIdentifiable<int>
	{
		private readonly EventDefinition definition;
		private readonly EntityBase entity;
		private readonly EventStatusWorkflowBase statusWorkflow;

		/// <summary>
		/// All occurrence in the right chronological order.
		/// </summary>
		private readonly EventOccurrenceCollection occurrences;

		/// <summary>
		/// Internal implementation of <see cref="Occurrences"/>.
		/// </summary>
		private readonly ReadOnlyCollection<EventOccurrence> occurrencesCollection;

		/// <summary>
		/// Internal implementation of <see cref="ChangeLogEntries"/>.
		/// </summary>
		private readonly IList<EventChangeLogEntry> changeLogEntries;

		private DateTime detectedTime;
		private DateTime? lastStatusChangeDateTime;
		private int id;
		private EventSeverity severity;
		private EventStatusChangeReason lastStatusChangeReason;
		private FiniteIntervalTime intervalTime;
		private int? userCommentsCount;
		private int? occurrencesCount;

		/// <summary>
		/// Initializes a new instance of the <see cref="Event"/> class.
		/// </summary>
		/// <param name="definition">The definition of the event.</param>
		/// <param name="entity">The entity.</param>
		/// <param name="detectedTime">The time the event was detected (in UTC).</param>
		/// <param name="startTime">
		/// The start time of the event (in UTC). The actual event start time can be superior if the event is
		/// quantified.
		/// </param>
		/// <param name="statusWorkflow">
		/// The status workflow specifying how the event should evolve between statuses, can't be <see langword="null"/>.
		/// </param>
		public Event(
			[NotNull] EventDefinition definition,
			[NotNull] EntityBase entity,
			DateTime detectedTime,
			DateTime startTime,
			[NotNull] EventStatusWorkflowBase statusWorkflow)
		{
			ValidationHelper.IsNotNull(definition, nameof(definition));
			ValidationHelper.IsNotNull(entity, nameof(entity));

			ValidationHelper.IsUtcDateTime(detectedTime, nameof(detectedTime));
			ValidationHelper.HasNoMillisecond(detectedTime, nameof(detectedTime));

			ValidationHelper.IsUtcDateTime(startTime, nameof(startTime));
			ValidationHelper.HasNoMillisecond(startTime, nameof(startTime));

			ValidationHelper.IsNotNull(statusWorkflow, nameof(statusWorkflow));

			this.definition = definition;
			this.entity = entity;
			this.detectedTime = detectedTime;
			// A new event starts as a zero-length interval at its start time; EndTime and
			// StartTime are widened later by occurrences and Close.
			this.intervalTime = new FiniteIntervalTime(startTime, startTime);
			// Severity defaults to Critical until a caller sets it.
			this.severity = EventSeverity.Critical;
			this.statusWorkflow = statusWorkflow;
			// The workflow keeps a back reference to this event, so one workflow instance must not
			// be shared between events.
			this.statusWorkflow.Event = this;
			// The collection needs the owning event to set each inserted occurrence's Event back
			// reference.
			this.occurrences = new EventOccurrenceCollection(this);
			// Callers only get this read-only wrapper, so every insert goes through the overlap
			// check and back-reference code in EventOccurrenceCollection.
			this.occurrencesCollection = new ReadOnlyCollection<EventOccurrence>(this.occurrences);
			this.changeLogEntries = new List<EventChangeLogEntry>();
			this.ChangeLogEntries = new ReadOnlyCollection<EventChangeLogEntry>(this.changeLogEntries);
		}

		/// <summary>
		/// Gets the definition of the event.
		/// </summary>
		/// <remarks>
		/// The is never <see langword="null"/>.
		/// </remarks>
		[NotNull]
		public EventDefinition Definition
		{
			get { return this.definition; }
		}

		/// <summary>
		/// Gets the entity the event has been detected on.
		/// </summary>
		/// <remarks>
		/// The is never <see langword="null"/>.
		/// </remarks>
		[NotNull]
		public EntityBase Entity
		{
			get { return this.entity; }
		}

		/// <summary>
		/// Gets the time the event was detected (in UTC).
		/// </summary>
		public DateTime DetectedTime
		{
			get { return this.detectedTime; }
			internal set
			{
				ValidationHelper.IsUtcDateTime(value, nameof(value));
				ValidationHelper.HasNoMillisecond(value, nameof(value));

				this.detectedTime = value;
			}
		}

		/// <summary>
		/// Gets the start time of the event. The actual event start time can be superior if the event is
		/// quantified.
		/// </summary>
		public DateTime StartTime
		{
			get
			{
				return this.intervalTime.Start;
			}

			internal set
			{
				ValidationHelper.IsUtcDateTime(value, nameof(value));
				ValidationHelper.HasNoMillisecond(value, nameof(value));

				// StartTime and EndTime are checked against each other, so moving an event later
				// needs EndTime set before StartTime.
				if (value > this.EndTime)
				{
					throw new ArgumentOutOfRangeException(nameof(value), value, EventsResources.EventStartTimeShouldBeBeforeEndTime);
				}

				// The event must begin no later than its first occurrence; an occurrence starting
				// before the new value rejects it.
				if (this.Occurrences.Any(occ => occ.StartTime < value))
				{
					throw new ArgumentOutOfRangeException(nameof(value), value, EventsResources.EventOccurenceStartTimeGreaterEventStartTime);
				}

				this.intervalTime = new FiniteIntervalTime(value, this.EndTime);
			}
		}

		/// <summary>
		/// Gets the end time of the event.
		/// </summary>
		public DateTime EndTime
		{
			get
			{
				return this.intervalTime.End;
			}

			internal set
			{
				ValidationHelper.IsUtcDateTime(value, nameof(value));
				ValidationHelper.HasNoMillisecond(value, nameof(value));

				// Equal start and end are allowed, giving a zero-length event.
				if (this.StartTime > value)
				{
					throw new ArgumentOutOfRangeException(nameof(value), value, EventsResources.EventEndTimeShouldBeGreaterThanStartTime);
				}

				this.intervalTime = new FiniteIntervalTime(this.StartTime, value);
			}
		}

		/// <summary>
		/// Gets the duration of the event.
		/// </summary>
		public TimeSpan Duration
		{
			get { return this.EndTime - this.StartTime; }
		}

		/// <summary>
		/// Gets the severity of the event (if any).
		/// </summary>
		public EventSeverity Severity
		{
			get
			{
				return this.severity;
			}

			internal set
			{
				ValidationHelper.IsDefined(value, nameof(value));

				this.severity = value;
			}
		}

		/// <summary>
		/// Gets the quantification associated to the event.
		/// </summary>
		/// <remarks>
		/// When a event has been computed, its quantification is actually computed from its occurrences. If a
		/// quantified event has no occurrence (which can happen for instance with a recurrence mode that's not
		/// time-series based), the quantification can be <see cref="double.NaN"/>.
		/// </remarks>
		public double Quantification { get; internal set; }

		/// <summary>
		/// Gets the number of occurrences associated to the event when the exact number of occurrences isn't
		/// available (see remarks).
		/// </summary>
		/// <remarks>
		/// When a event has been computed, its number of occurrence is actually computed from its list of occurrences
		/// and this value thus doesn't need to be used. In some sitations this number of occurrences can however be
		/// known without fetching all the actual occurrences, in which case this value is set. When specified, this
		/// number isn't necessarily in sync with the number of occurrences in <see cref="Occurrences"/>.
		/// </remarks>
		public int? OccurrencesCount
		{
			get
			{
				return this.occurrencesCount;
			}

			internal set
			{
				// Null means unknown; zero is a valid count.
				ContractReboot.Requires<ArgumentOutOfRangeException>(!value.HasValue || value.Value.CompareTo(0) >= 0);

				this.occurrencesCount = value;
			}
		}

		/// <summary>
		/// Gets the reason of the last change of the event status (if available). Typically only closing event can have
		/// a reason.
		/// </summary>
		public EventStatusChangeReason LastStatusChangeReason
		{
			get
			{
				return this.lastStatusChangeReason;
			}

			internal set
			{
				this.lastStatusChangeReason = value;
			}
		}

		/// <summary>
		/// Gets the date and time when the last status change occurred (if available).
		/// </summary>
		public DateTime? LastStatusChangeDateTime
		{
			get
			{
				return this.lastStatusChangeDateTime;
			}

			internal set
			{
				ValidationHelper.IsUtcDateTime(value, nameof(value));
				ValidationHelper.HasNoMillisecond(value, nameof(value));

				this.lastStatusChangeDateTime = value;
			}
		}

		/// <summary>
		/// Gets the status of the event.
		/// </summary>
		public EventStatus Status
		{
			get { return this.statusWorkflow.CurrentStatus; }
		}

		/// <summary>
		/// Gets the ID of the event.
		/// </summary>
		public int Id
		{
			get
			{
				return this.id;
			}

			internal set
			{
				ValidationHelper.IsValidId(value, nameof(value));

				this.id = value;
			}
		}

		/// <summary>
		/// Gets the number of user comments associated to the event when the exact number of
		/// comments isn't available (see remarks).
		/// </summary>
		/// <remarks>
		/// When a event has been computed, its number of user comments is actually computed from its list of user
		/// comments and this value thus doesn't need to be used. In some situations this number of user comment can however be
		/// known without fetching all the actual user comments, in which case this value is set. When specified, this
		/// number isn't necessarily in sync with the number of user comments in <see cref="Occurrences"/>.
		/// </remarks>
		public int? UserCommentsCount
		{
			get
			{
				return this.userCommentsCount;
			}

			internal set
			{
				ContractReboot.Requires<ArgumentOutOfRangeException>(!value.HasValue || value.Value.CompareTo(0) >= 0);

				this.userCommentsCount = value;
			}
		}

		/// <summary>
		/// Gets the occurrences of the event (never <see langword="null"/>).
		/// </summary>
		public ReadOnlyCollection<EventOccurrence> Occurrences
		{
			get { return this.occurrencesCollection; }
		}

		/// <summary>
		/// Gets the changes for this event log entries.
		/// </summary>
		public ReadOnlyCollection<EventChangeLogEntry> ChangeLogEntries { get; }

		/// <summary>
		/// Gets the last occurrence of the event.
		/// </summary>
		/// <value>
		/// The last occurrence of the event or <see langword="null"/> if the event has no occurrence.
		/// </value>
		public EventOccurrence LastOccurrence
		{
			get { return this.occurrences.LastOrDefault(); }
		}

		/// <summary>
		/// Gets the first occurrence of the event.
		/// </summary>
		/// <value>
		/// The first occurrence of the event or <see langword="null"/> if the event has no occurrence.
		/// </value>
		public EventOccurrence FirstOccurrence
		{
			get { return this.occurrences.FirstOrDefault(); }
		}

		/// <summary>
		/// Gets the interval time.
		/// </summary>
		public FiniteIntervalTime IntervalTime
		{
			get
			{
				return this.intervalTime;
			}
		}

		int IEventPersistenceInfo.Id
		{
			get { return this.Id; }
			set { this.Id = value; }
		}

		Guid IEventPersistenceInfo.DefinitionId
		{
			get { return this.Definition.Id; }
		}

		Guid IEventPersistenceInfo.EntityId
		{
			get { return this.Entity.Id; }
		}

		byte IEventPersistenceInfo.StatusId
		{
			get { return this.Status.Id; }
		}

		int? IEventPersistenceInfo.LastStatusChangeReasonId
		{
			// A missing reason is persisted as a null id.
			get { return this.LastStatusChangeReason?.Id; }
		}

		internal EventStatusWorkflowBase StatusWorkflow
		{
			get { return this.statusWorkflow; }
		}

		/// <summary>
		/// Returns a <see cref="System.String" /> that represents this instance.
		/// </summary>
		/// <returns>A <see cref="System.String" /> that represents this instance.</returns>
		public override string ToString()
		{
			return StringHelper.FormatCurrentCulture(
				"{0} - {1} -> {2} (Quantification: {3})",
				this.Definition.Name,
				this.StartTime,
				this.EndTime,
				this.Quantification);
		}

		/// <summary>
		/// Gets the status that can be reached after this end from its current status.
		/// </summary>
		/// <returns>A (non-<see langword="null"/> possibly empty) list of status.</returns>
		public IReadOnlyCollection<EventStatus> GetNextPossibleTransitions()
		{
			return this.statusWorkflow.GetNextPossibleTransitions();
		}

		/// <summary>
		/// Closes this event.
		/// </summary>
		public void Close()
		{
			// The end is taken from the last occurrence because the list is kept sorted by start
			// time and occurrences cannot overlap.
			if (this.LastOccurrence != null)
			{
				this.EndTime = this.LastOccurrence.EndTime;

				foreach (EventOccurrence occurrence in this.Occurrences)
				{
					// Every occurrence is marked closed, including ones that were already closed.
					occurrence.IsClosed = true;
				}
			}
			else
			{
				// With no occurrences the event collapses to zero length at its start time.
				this.EndTime = this.StartTime;
			}
		}

		internal void AddOccurrence(EventOccurrence occurrence)
		{
			ValidationHelper.IsNotNull(occurrence, nameof(occurrence));

			int i;

			// Linear scan for the first occurrence starting strictly later, so an equal start time
			// is inserted after existing ones; cost grows with the count.
			for (i = 0; i < this.occurrences.Count; i++)
			{
				if (this.occurrences[i].StartTime > occurrence.StartTime)
				{
					break;
				}
			}

			// Insert runs the overlap check and may throw before the start time is touched,
			// leaving the event unchanged.
			this.occurrences.Insert(i, occurrence);

			// Only the start is widened; EndTime is not extended for an occurrence ending later.
			if (occurrence.StartTime < this.StartTime)
			{
				this.StartTime = occurrence.StartTime;
			}
		}

		internal void AddOccurrences(IReadOnlyCollection<EventOccurrence> occurrences)
		{
			ValidationHelper.AllItemsAreNotNull(occurrences, nameof(occurrences));

			// Unlike AddOccurrence, this does not move the event's StartTime.
			this.occurrences.AddRange(occurrences);
		}

		internal void RemoveOccurence(EventOccurrence occurrence)
		{
			ValidationHelper.IsNotNull(occurrence, nameof(occurrence));

			// Removing an occurrence not held by this event is an error, not a silent no-op.
			if (!this.occurrences.Contains(occurrence))
			{
				throw new ArgumentException(EventsResources.SqlEventRepositoryRemoveOccurrenceException);
			}

			// The removed occurrence's Event reference is left as it was.
			this.occurrences.Remove(occurrence);
		}

		internal void ClearOccurrences()
		{
			this.occurrences.Clear();
		}

		internal void AddChangeLogEntries(IReadOnlyCollection<EventChangeLogEntry> changeLogEntries)
		{
			ValidationHelper.AllItemsAreNotNull(changeLogEntries);

			this.changeLogEntries.AddRange(changeLogEntries);
		}

		/// <summary>
		/// Represents a collection of occurrences associated to an event.
		/// </summary>
		private sealed class EventOccurrenceCollection : Collection<EventOccurrence>
		{
			private readonly Event @event;

			internal EventOccurrenceCollection(Event @event)
			{
				ValidationHelper.IsNotNull(@event, nameof(@event));

				this.@event = @event;
			}

			public void AddRange(IReadOnlyCollection<EventOccurrence> occurrences)
			{
				ValidationHelper.AllItemsAreNotNull(occurrences, nameof(occurrences));

				foreach (EventOccurrence occurrence in occurrences)
				{
					int i;

					// Find the position for the occurrence:
					for (i = 0; i < this.Items.Count; i++)
					{
						// Same ordering rule as Event.AddOccurrence, keeping the list sorted by
						// start time.
						if (this.Items[i].StartTime > occurrence.StartTime)
						{
							break;
						}
					}

					// Writing to Items directly skips InsertItem, so ranges added here are not
					// checked for overlap.
					this.Items.Insert(i, occurrence);
					occurrence.Event = this.@event;
				}
			}

			protected override void InsertItem(int index, EventOccurrence item)
			{
				// Any overlap with an existing occurrence throws before insertion, keeping
				// occurrences non-overlapping.
				if (this.Any(occurrence => occurrence.Interval.OverlapsWith(item.Interval)))
				{
					throw new InvalidOperationException(EventsResources.UnableToOverlapsEventOccurrence);
				}

				base.InsertItem(index, item);
				item.Event = this.@event;
			}

			protected override void ClearItems()
			{
				// Back references are cleared before the list is emptied so detached occurrences
				// no longer point to this event.
				foreach (EventOccurrence occurrence in this.Items)
				{
					occurrence.Event = null;
				}

				base.ClearItems();
			}
		}
	}
}
