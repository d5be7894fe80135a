/*
 * Holds one event change log entry in flat form, with type and source as bytes, old and new values
 * as strings, and the event referenced by an integer id.
 */
namespace FendaVia.Em2s.Events
{
	using System;

	/// <summary>
	/// Represents a change to an event.
	/// </summary>
	internal class EventChangeLogEntryDatabase
	{
		public EventChangeLogEntryDatabase()
		{
			// Until assigned, DateTime holds DateTimeHelper.UtcMaxValueInSeconds instead of the
			// DateTime default.
			this.DateTime = DateTimeHelper.UtcMaxValueInSeconds;
		}

		public int Id { get; set; }

		public DateTime DateTime { get; set; }

		public byte Type { get; set; }

		public byte Source { get; set; }

		public string OldValue { get; set; }

		public string NewValue { get; set; }

		public int EventId { get; set; }

		public string Comment { get; set; }

		public string UserName { get; set; }
	}
}
