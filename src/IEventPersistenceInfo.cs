using System;
using System.Collections.ObjectModel;

namespace FendaVia.Em2s.Events
{
    /// <summary>
    /// Defines the information used to persist detected events.
    /// </summary>
    public interface IEventPersistenceInfo
    {
        /// <summary>
        /// Gets or sets a unique (much likely database persisted) identification number.
        /// </summary>
        int Id { get; set; }

        /// <summary>
        /// Gets the date and time an event was detected in the application.
        /// </summary>
        DateTime DetectedTime { get; }

        /// <summary>
        /// Gets the date and time of the event's starting date and time.
        /// </summary>
        DateTime StartTime { get; }

        /// <summary>
        /// Gets the date and time of the event's ending date and time.
        /// </summary>
        DateTime EndTime { get; }

        /// <summary>
        /// Gets the (well-known and defined in an application) identification number of the definition
        /// that detected the event, i.g. the event definition.
        /// </summary>
        Guid DefinitionId { get; }

        /// <summary>
        /// Gets the identification number of a <see cref="EntityId"/> i.g. a domain instance's identification number
        /// which <see cref="Event"/> tellsabout.
        /// </summary>
        Guid EntityId { get; }

        /// <summary>
        /// Gets the severity the event is being quantified by.
        /// </summary>
        EventSeverity Severity { get; }

        /// <summary>
        /// Gets the last defined Status identification number of the <see cref="Event" />.
        /// </summary>
        byte StatusId { get; }

        /// <summary>
        /// Gets the identification number of the last reason provided when changing status of the <see cref="Event" />.
        /// </summary>
        int? LastStatusChangeReasonId { get; }

        /// <summary>
        /// Gets the last date and time of the event status change.
        /// </summary>
        DateTime? LastStatusChangeDateTime { get; }

        /// <summary>
        /// Gets the persisted event quantification value
        /// that represents impact, severity or some other metric computed over event occurrences.
        /// </summary>
        double Quantification { get; }

        /// <summary>
        /// Gets the collection containing all event occurrences that make an <see cref="Event"/>.
        /// </summary>
        ReadOnlyCollection<EventOccurrence> Occurrences { get; }

        /// <summary>
        /// Gets an additional non-mapped property reflecting a number of user messages persisted in <see cref="Event"/> change-log.
        /// </summary>
        int? UserCommentsCount { get; }

        /// <summary>
        /// Gets an additional non-mapped property reflecting a number of event occurrences persisted in <see cref="Event"/>.
        /// </summary>
        int? OccurrencesCount { get; }
    }
}
