namespace FendaVia.Em2s.Events
{
	using System;
	using System.Diagnostics.Contracts;

	using JetBrains.Annotations;

	/// <summary>
	/// Represents a change to an event.
	/// </summary>
	public sealed class EventChangeLogEntry
	{
		private readonly DateTime dateTime;
		private readonly EventChangeLogEntryType type;
		private readonly EventSource source;
		private readonly object oldValue;
		private readonly object newValue;
		private readonly string comment;
		private readonly string userName;

		/// <summary>
		/// Initializes a new instance of the <see cref="EventChangeLogEntry"/> class.
		/// </summary>
		/// <param name="dateTime">The date and time the entry was created (in UTC).</param>
		/// <param name="type">The type of change.</param>
		/// <param name="source">The source of the change.</param>
		/// <param name="oldValue">The old value.</param>
		/// <param name="newValue">The new value.</param>
		public EventChangeLogEntry(DateTime dateTime, EventChangeLogEntryType type, EventSource source, [NotNull] object oldValue, [NotNull] object newValue)
			: this(dateTime, type, source, oldValue, newValue, null, null)
		{
			ValidationHelper.IsUtcDateTime(dateTime, nameof(dateTime));
			ValidationHelper.HasNoMillisecond(dateTime, nameof(dateTime));
			ValidationHelper.IsDefined(type, nameof(type));
			ValidationHelper.IsDefined(source, nameof(source));
			ValidationHelper.IsNotNull(oldValue, nameof(oldValue));
			ValidationHelper.IsNotNull(newValue, nameof(newValue));
			// Old and new values must share one runtime type, so for example an int cannot be
			// logged against a double.
			ContractReboot.Requires<ArgumentException>(oldValue.GetType() == newValue.GetType());
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="EventChangeLogEntry"/> class.
		/// </summary>
		/// <param name="dateTime">The date and time the entry was created (in UTC).</param>
		/// <param name="type">The type of change.</param>
		/// <param name="source">The source of the change.</param>
		/// <param name="oldValue">The old value.</param>
		/// <param name="newValue">The new value.</param>
		/// <param name="comment">An optional comment.</param>
		/// <param name="userName">The user name.</param>
		public EventChangeLogEntry(
			DateTime dateTime, EventChangeLogEntryType type, EventSource source, [NotNull] object oldValue, [NotNull] object newValue, [CanBeNull] string comment, [CanBeNull] string userName)
		{
			ValidationHelper.IsUtcDateTime(dateTime, nameof(dateTime));
			ValidationHelper.HasNoMillisecond(dateTime, nameof(dateTime));
			ValidationHelper.IsDefined(type, nameof(type));
			ValidationHelper.IsDefined(source, nameof(source));
			ValidationHelper.IsNotNull(oldValue, nameof(oldValue));
			ValidationHelper.IsNotNull(newValue, nameof(newValue));
			ContractReboot.Requires<ArgumentException>(oldValue.GetType() == newValue.GetType());

			this.dateTime = dateTime;
			this.type = type;
			this.source = source;
			this.oldValue = oldValue;
			this.newValue = newValue;
			this.comment = comment;
			this.userName = userName;
		}

		/// <summary>
		/// Gets the date and time the entry was created (in UTC).
		/// </summary>
		public DateTime DateTime
		{
			get { return this.dateTime; }
		}

		/// <summary>
		/// Gets the type of change.
		/// </summary>
		public EventChangeLogEntryType Type
		{
			get { return this.type; }
		}

		/// <summary>
		/// Gets the source of the change.
		/// </summary>
		public EventSource Source
		{
			get { return this.source; }
		}

		/// <summary>
		/// Gets the old value.
		/// </summary>
		public object OldValue
		{
			get { return this.oldValue; }
		}

		/// <summary>
		/// Gets the new value.
		/// </summary>
		public object NewValue
		{
			get { return this.newValue; }
		}

		/// <summary>
		/// Gets an optional comment (can be <see langword="null"/>).
		/// </summary>
		public string Comment
		{
			get { return this.comment; }
		}

		/// <summary>
		/// Gets the user name.
		/// </summary>
		public string UserName
		{
			get
			{
				return this.userName;
			}
		}
	}
}
