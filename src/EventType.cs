using System;
using System.Collections.Generic;
using System.Linq;

namespace FendaVia.Em2s.Events
{
    /// <summary>
    /// Represents an <see cref="Event" /> type.
    /// </summary>
    /// <remarks>
    /// This concept is no more accepted and has been deleted.
    /// </remarks>
    [Obsolete("The concept of event type has been removed and should not be used.")]
    public sealed class EventType
    {
        #region Fields

        [Obsolete("The concept of event type has been removed and should not be used.")]
        private static readonly IList<EventType> registeredTypes = new List<EventType>();
        [Obsolete("The concept of event type has been removed and should not be used.")]
        private readonly int id;
        [Obsolete("The concept of event type has been removed and should not be used.")]
        private LocalizableString name;

        #endregion

        #region Constructors

        [Obsolete("The concept of event type has been removed and should not be used.")]
        private EventType(int id, LocalizableString name)
        {
            ValidationHelper.IsValidId(id, "id");
            ValidationHelper.IsNotNullOrWhiteSpace(name, "name");

            this.id = id;
            this.name = name;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the name of the event type.
        /// </summary>
        /// <value>
        /// The name of the event type.
        /// </value>
        [Obsolete("The concept of event type has been removed and should not be used.")]
        public LocalizableString Name
        {
            get { return name; }
        }

        /// <summary>
        /// Gets the type identifier.
        /// </summary>
        /// <value>
        /// The type identifier.
        /// </value>
        [Obsolete("The concept of event type has been removed and should not be used.")]
        public int Id
        {
            get { return id; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Registers the specified identifier.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="name">The name.</param>
        [Obsolete("The concept of event type has been removed and should not be used.")]
        public static EventType Register(int id, LocalizableString name)
        {
            ValidationHelper.IsValidId(id, "id");
            ValidationHelper.IsNotNullOrWhiteSpace(name, "name");

            lock (registeredTypes)
            {
                // Registration follows the same once-per-id rule as EventStatus, and is kept only
                // for compatibility.
                if (registeredTypes.Any(t => t.Id == id))
                {
                    throw new InvalidOperationException(StringHelper.FormatCurrentCulture(EventsResources.EventTypeAlreadyRegistered, id));
                }

                var type = new EventType(id, name);
                registeredTypes.Add(type);
                return type;
            }
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            return Name;
        }

        #endregion
    }
}
