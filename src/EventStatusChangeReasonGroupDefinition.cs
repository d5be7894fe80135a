using System;
using System.Collections.Generic;
using System.Linq;

namespace FendaVia.Em2s.Events
{
    /// <summary>
    /// Represents a definition of an event status change reason group.
    /// </summary>
    public sealed class EventStatusChangeReasonGroupDefinition
    {
        /// <summary>
        /// This is a process-wide registry of group definitions, keyed by byte id. It is separate
        /// from the EventStatus registry, so the two may reuse the same ids.
        /// </summary>
        private static readonly IList<EventStatusChangeReasonGroupDefinition> registeredStatusChangeReasonDefinitions = new List<EventStatusChangeReasonGroupDefinition>();
        private readonly byte id;
        private readonly LocalizableString name;

        private EventStatusChangeReasonGroupDefinition(byte id, LocalizableString name)
        {
            ValidationHelper.IsValidId(id, "id");
            ValidationHelper.IsNotNullOrWhiteSpace(name, "name");

            this.id = id;
            this.name = name;
        }

        /// <summary>
        /// Gets the identifier.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        public byte Id
        {
            get { return id; }
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public LocalizableString Name
        {
            get { return name; }
        }

        /// <summary>
        /// Registers an event status change reason definition.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="name">The name.</param>
        /// <returns>The <see cref="EventStatusChangeReasonGroupDefinition" />.</returns>
        public static EventStatusChangeReasonGroupDefinition Register(byte id, LocalizableString name)
        {
            ValidationHelper.IsValidId(id, "id");
            ValidationHelper.IsNotNullOrWhiteSpace(name, "name");

            lock (registeredStatusChangeReasonDefinitions)
            {
                // A duplicate id throws instead of overwriting. Definitions must therefore be
                // registered once, typically from static initialisers.
                if (registeredStatusChangeReasonDefinitions.Any(s => s.Id == id))
                {
                    throw new InvalidOperationException(StringHelper.FormatCurrentCulture(EventsResources.EventStatusGroupDefinitionAlreadyRegistered, id));
                }

                var definition = new EventStatusChangeReasonGroupDefinition(id, name);
                registeredStatusChangeReasonDefinitions.Add(definition);

                return definition;
            }
        }

        /// <summary>
        /// Tries to get event status change reason definition instance from identifier.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <returns>An <see cref="EventStatusChangeReasonGroupDefinition" />.</returns>
        public static EventStatusChangeReasonGroupDefinition TryFromId(int id)
        {
            ValidationHelper.IsValidId(id, "id");

            lock (registeredStatusChangeReasonDefinitions)
            {
                // Returns null when the id has not been registered. FromId turns that null into an
                // exception.
                return registeredStatusChangeReasonDefinitions.SingleOrDefault(s => s.Id == id);
            }
        }

        /// <summary>
        /// Gets event status change reason definition instance from identifier.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <returns>An <see cref="EventStatusChangeReasonGroupDefinition" />.</returns>
        public static EventStatusChangeReasonGroupDefinition FromId(int id)
        {
            // The id is validated here and validated again inside TryFromId. Both checks run
            // before the lookup.
            ValidationHelper.IsValidId(id, "id");

            var definition = TryFromId(id);
            if (definition == null)
            {
                throw new InvalidOperationException(StringHelper.FormatCurrentCulture(EventsResources.EventStatusGroupDefinitionNotFound, id));
            }

            return definition;
        }

        /// <summary>
        /// Converts this instance to string.
        /// </summary>
        /// <returns>The description of this instance.</returns>
        public override string ToString()
        {
            return Name.ToString();
        }
    }
}
