namespace FendaVia.Em2s.Events
{
	using System;
	using System.Collections.ObjectModel;
	using System.Diagnostics.Contracts;

	using JetBrains.Annotations;

	/// <summary>
	/// Represents filtering criteria for event's change log entry.
	/// </summary>
	/// <threadsafety static="true" instance="true"/>
	public sealed class EventChangeLogCriteria
	{
		private readonly Collection<EventChangeLogEntryType> types;
		private int? eventId;
		private SortOrder sortOrder;
		private int startResults;
		private int? maxResults;

		/// <summary>
		/// Initializes a new instance of the <see cref="EventChangeLogCriteria"/> class.
		/// </summary>
		public EventChangeLogCriteria()
		{
			this.types = new Collection<EventChangeLogEntryType>();
			this.sortOrder = SortOrder.Descending;
		}

		/// <summary>
		/// Gets the types to be considered.
		/// </summary>
		/// <remarks>
		/// By default (empty list), all types are considered.
		/// </remarks>
		[NotNull]
		public Collection<EventChangeLogEntryType> Types
		{
			get { return this.types; }
		}

		/// <summary>
		/// Gets or sets the sort order (default <see cref="SortOrder.Descending"/>).
		/// </summary>
		public SortOrder SortOrder
		{
			get
			{
				return this.sortOrder;
			}

			set
			{
				ValidationHelper.IsDefined(value, nameof(value));

				this.sortOrder = value;
			}
		}

		/// <summary>
		/// Gets or sets the ID of the event (if there are no <c>null</c> all events are considered).
		/// </summary>
		public int? EventId
		{
			get
			{
				return this.eventId;
			}

			set
			{
				ValidationHelper.IsValidId(value, nameof(value));

				this.eventId = value;
			}
		}

		/// <summary>
		/// Gets or sets the number of results to skip.
		/// </summary>
		/// <value>A positive or null number of results to skip (default is 0).</value>
		public int StartResults
		{
			get
			{
				return this.startResults;
			}

			set
			{
				// Zero is allowed, meaning skip nothing.
				ValidationHelper.IsGreaterOrEqualThan(value, 0, null);

				this.startResults = value;
			}
		}

		/// <summary>
		/// Gets or sets the maximum number of results to return.
		/// </summary>
		/// <value>
		/// A positive (greater than 0) number of results to return or <see langword="null"/> if there are no limit
		/// (default null).
		/// </value>
		public int? MaxResults
		{
			get
			{
				return this.maxResults;
			}

			set
			{
				// Zero or negative limits are rejected; null means no limit.
				ContractReboot.Requires<ArgumentException>(!value.HasValue || value.Value >= 1);

				this.maxResults = value;
			}
		}
	}
}
