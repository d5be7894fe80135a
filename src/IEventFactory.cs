using System;

namespace FendaVia.Em2s.Events
{
    /// <summary>
    /// Defines a factory interface for creating <see cref="Event" /> objects.
    /// </summary>
    internal interface IEventFactory
    {
        /// <summary>
        /// Creates a new <see cref="Event"/> object.
        /// </summary>
        /// <param name="startTime">The time of the new <see cref="Event"/> is being detected.</param>
        /// <returns>The object implementing the <see cref="Event"/> interface.</returns>
        /// <exception cref="ArgumentOutOfRangeException">
        /// Parameter <paramref name="startTime" /> is out of range.
        /// </exception>
        Event Create(DateTime startTime);
    }
}
