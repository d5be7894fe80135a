/*
 * Exposes an event's change log entries as a read-only collection.
 */
using System.Collections.ObjectModel;

namespace FendaVia.Em2s.Events
{
    internal interface IEventChangeLogPersistenceInfo
    {
        ReadOnlyCollection<EventChangeLogEntry> ChangeLogs { get; }
    }
}
