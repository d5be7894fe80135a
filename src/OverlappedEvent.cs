/*
 * Read-only pairing of an event with a double coefficient. The constructor checks the coefficient
 * against 0 and 1 before the null check on the event.
 */
namespace FendaVia.Em2s.Events
{
  public class OverlappedEvent
  {
    private readonly Event @event;
    private readonly double coefficient;

    public OverlappedEvent(Event @event, double coefficient)
    {
      ValidationHelper.IsBetween<double>(coefficient, 0, 1, null);
      ValidationHelper.IsNotNull(@event, "event");

      this.@event = @event;
      this.coefficient = coefficient;
    }

    public Event Event
    {
      get { return @event; }
    }

    public double Coefficient
    {
      get { return coefficient; }
    }
  }
}
