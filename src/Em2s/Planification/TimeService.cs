using System;

namespace FendaVia.Em2s.Planification
{
    /// <summary>
    /// The system clock, in whole UTC seconds, with the local time zone of the machine.
    /// </summary>
    public sealed class TimeService : ITimeService
    {
        /// <summary>
        /// Gets <see cref="DateTime.UtcNow"/> truncated to whole seconds (Kind Utc).
        /// </summary>
        public DateTime GetCurrentUtcTimeInSeconds()
        {
            var ticks = DateTime.UtcNow.Ticks;
            return new DateTime(ticks - ticks % TimeSpan.TicksPerSecond, DateTimeKind.Utc);
        }

        /// <summary>
        /// Converts a UTC time to <see cref="TimeZoneInfo.Local"/>.
        /// </summary>
        public DateTime ConvertTimeToLocal(DateTime utcTime)
        {
            return TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(utcTime, DateTimeKind.Utc), TimeZoneInfo.Local);
        }
    }
}
