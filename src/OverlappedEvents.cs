/*
 * Groups one event with a collection of the OverlappedEvent entries that overlap it.
 */
using System.Collections.ObjectModel;

namespace FendaVia.Em2s.Events
{
  public class OverlappedEvents
  {
    #region Construction

    public OverlappedEvents(Event @event)
    {
      ValidationHelper.IsNotNull(@event, "event");
      this.@event = @event;
      // The collection starts empty and is handed out directly by Overlaps. Callers add or remove
      // entries on it, but the reference itself stays fixed.
      this.overlaps = new Collection<OverlappedEvent>();
    }

    #endregion

    #region Private readonly fields

    private readonly Event @event;
    private readonly Collection<OverlappedEvent> overlaps;

    #endregion

    public Event Event
    {
      get { return @event; }
    }

    public Collection<OverlappedEvent> Overlaps
    {
      get
      {
        return overlaps;
      }
    }
  }
}
