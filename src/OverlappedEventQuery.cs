/*
 * Query settings for overlapped events. They hold a nested query describing the overlapping
 * events, a decimal overlap coefficient checked against 0 and 1, and a same-period option checked
 * with IsDefined.
 */
namespace FendaVia.Em2s.Events
{
  public sealed class OverlappedEventQuery : EventQuery
  {
    #region private readonly fields

    private readonly OverlapsEventQuery overlappedEvents;

    #endregion

    #region private fields

    private OverlappedEventQueryPeriod samePeriod;
    /// <summary>
    /// Until the setter runs, this holds 0, which is within the checked range.
    /// </summary>
    private decimal overlapCoefficient;

    #endregion

    public OverlappedEventQuery()
    {
      // The nested query is created once here and exposed only as EventQueryBase, so callers can
      // configure it but never replace it.
      overlappedEvents = new OverlapsEventQuery();
    }

    public decimal OverlapCoefficient
    {
      get
      {
        return overlapCoefficient;
      }
      set
      {
        ValidationHelper.IsBetween<decimal>(value, 0, 1, null);
        overlapCoefficient = value;
      }
    }

    public EventQueryBase OverlappedEvents
    {
      get { return overlappedEvents; }
    }

    public OverlappedEventQueryPeriod SamePeriod
    {
      get
      {
        return samePeriod;
      }
      set
      {
        ValidationHelper.IsDefined(value, "value");
        samePeriod = value;
      }
    }

    #region Custom classes

    /// <summary>
    /// Has no members of its own; it gives the readonly field a concrete type derived from
    /// EventQueryBase.
    /// </summary>
    private sealed class OverlapsEventQuery : EventQueryBase
    {
    }

    #endregion
  }
}
