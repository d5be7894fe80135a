using System;

namespace FendaVia.Em2s.Planification
{
    /// <summary>
    /// Gives the current time and converts times for display.
    /// </summary>
    public interface ITimeService
    {
        /// <summary>
        /// Gets the current UTC time (Kind Utc) without its sub-second part.
        /// </summary>
        DateTime GetCurrentUtcTimeInSeconds();

        /// <summary>
        /// Converts a UTC time to local time.
        /// </summary>
        DateTime ConvertTimeToLocal(DateTime utcTime);
    }
}
