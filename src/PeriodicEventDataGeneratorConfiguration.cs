/*
 * Generator configuration that holds a fixed period. The constructor checks that the period is
 * greater than zero and has no millisecond part.
 */
using System;

namespace FendaVia.Em2s.Events
{
  public sealed class PeriodicEventDataGeneratorConfiguration : EventDataGeneratorConfigurationBase
  {
    private TimeSpan period;

    public PeriodicEventDataGeneratorConfiguration(TimeSpan period)
    {
      ValidationHelper.IsGreaterThan(period, TimeSpan.Zero, null);
      ValidationHelper.HasNoMillisecond(period, "period");
      this.period = period;
    }

    public TimeSpan Period
    {
      get { return period; }
    }
  }
}
