/*
 * Holds the description of one kind of event and keeps a process-wide registry of them, keyed by
 * Guid. A definition can only be created through Register, which receives a configured
 * EventDefinitionBuilder and copies its values. FromId finds a definition again, Registered lists
 * them all, and ResetDefinitions empties the registry. Every registry access locks the static
 * dictionary, so these calls can run from several threads.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace FendaVia.Em2s.Events
{
    /// <summary>
    /// Represents the Event definition.
    /// </summary>
    public sealed class EventDefinition
    {
        #region Fields
        /// <summary>
        /// This dictionary is shared by every caller in the process and is also the lock object.
        /// Entries are added only by Register and removed, all at once, only by ResetDefinitions.
        /// </summary>
        private static readonly IDictionary<Guid, EventDefinition> registeredDefinitions = new Dictionary<Guid, EventDefinition>();

        private readonly Guid id;
        private readonly EventCategory category;
        #region Obsolete
        [Obsolete("The concept of event type has been removed and should not be used.")]
        private readonly EventType type;
        #endregion

        private readonly bool isRelativeQuantification;
        private readonly IEventQuantificationMethod eventQuantificationMethod;
        private readonly IEventOccurrenceQuantificationMethod occurrenceQuantificationMethod;

        private readonly IEventSeverityMethod severityMethod;
        private readonly IEventOccurrenceSeverityMethod occurrenceSeverityMethod;
        /// <summary>
        /// This field is not readonly, but like the others it is set only in the constructor.
        /// </summary>
        private LocalizableString name;
        #endregion

        #region Constructors
        /// <summary>
        /// The constructor is private so that instances come only from Register, which has already
        /// checked that the id is free. The builder's current severity methods and relative flag
        /// are copied here, so later With calls on the same builder do not reach this definition.
        /// </summary>
        private EventDefinition(EventDefinitionBuilder builder)
        {
            ValidationHelper.IsNotNull(builder, "builder");

            id = builder.Id;
            category = builder.Category;
            type = builder.Type;
            name = builder.Name;
            eventQuantificationMethod = builder.EventQuantificationMethod;
            occurrenceQuantificationMethod = builder.OccurrenceQuantificationMethod;
            severityMethod = builder.SeverityMethod;
            occurrenceSeverityMethod = builder.OccurrenceSeverityMethod;
            isRelativeQuantification = builder.IsRelativeQuantification;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the registered event definitions.
        /// </summary>
        public static EventDefinition[] Registered
        {
            get
            {
                // The sort and the ToArray copy both run inside the lock, so a concurrent Register
                // or ResetDefinitions cannot change the snapshot while it is built. For example,
                // definitions named B, A and C come back as A, B, C.
                lock (registeredDefinitions)
                {
                    return registeredDefinitions.Values.OrderBy(definition => definition.Name.Value).ToArray();
                }
            }
        }

        /// <summary>
        /// Gets the id.
        /// </summary>
        public Guid Id
        {
            get
            {
                return id;
            }
        }

        /// <summary>
        /// Gets the category.
        /// </summary>
        public EventCategory Category
        {
            get
            {
                return category;
            }
        }

        /// <summary>
        /// Gets the event name.
        /// <remarks>
        /// Human readable name.
        /// </remarks>
        /// </summary>
        public LocalizableString Name
        {
            get
            {
                return name;
            }
        }

        #region Obsolete
        /// <summary>
        /// Gets the event type.
        /// </summary>
        [Obsolete("The concept of event type has been removed and should not be used.")]
        public EventType Type
        {
            get
            {
                return type;
            }
        }
        #endregion

        /// <summary>
        /// This is never null for a registered definition, because both Create paths reject a null
        /// quantification method before a builder exists.
        /// </summary>
        public IEventQuantificationMethod EventQuantificationMethod
        {
            get
            {
                return eventQuantificationMethod;
            }
        }

        public IEventOccurrenceQuantificationMethod OccurrenceQuantificationMethod
        {
            get
            {
                return occurrenceQuantificationMethod;
            }
        }

        /// <summary>
        /// Gets the severity method.
        /// </summary>
        public IEventSeverityMethod SeverityMethod
        {
            get
            {
                return severityMethod;
            }
        }

        /// <summary>
        /// This and SeverityMethod hold the Warning standards unless the builder's With methods
        /// replaced them before Register.
        /// </summary>
        public IEventOccurrenceSeverityMethod OccurrenceSeverityMethod
        {
            get
            {
                return occurrenceSeverityMethod;
            }
        }

        /// <summary>
        /// This is false unless WithRelativeQuantification was called on the builder before
        /// Register.
        /// </summary>
        public bool IsRelativeQuantification
        {
            get
            {
                return isRelativeQuantification;
            }
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Creates a <see cref="IEventDefinitionBuilder"/> instance.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="category">The event category.</param>
        /// <param name="type">The event type.</param>
        /// <param name="name">The event name.</param>
        /// <param name="eventQuantificationMethod">The event quantification method.</param>
        /// <param name="occurrenceQuantificationMethod">The occurrence quantification method.</param>
        /// <returns>A <see cref="IEventDefinitionBuilder"/> instance.</returns>
        [Obsolete("The concept of event type has been removed use the Create(Guid, EventCategory, LocalizableString, IEventQuantificationMethod, IEventOccurrenceQuantificationMethod) method instead.")]
        public static IEventDefinitionBuilder Create(Guid id, EventCategory category, EventType type, LocalizableString name, IEventQuantificationMethod eventQuantificationMethod, IEventOccurrenceQuantificationMethod occurrenceQuantificationMethod)
        {
            // The arguments are checked here as well as in the builder, so a bad call fails at
            // this public entry point. This overload also requires a non-null type, which the
            // other overload does not take.
            ValidationHelper.IsValidId(id, "id");
            ValidationHelper.IsDefined(category, "category");
            ValidationHelper.IsNotNull(type, "type");
            ValidationHelper.IsNotNullOrWhiteSpace(name, "name");
            ValidationHelper.IsNotNull(eventQuantificationMethod, "eventQuantificationMethod");
            ValidationHelper.IsNotNull(occurrenceQuantificationMethod, "occurrenceQuantificationMethod");

            return EventDefinitionBuilder.Create(id, category, type, name, eventQuantificationMethod, occurrenceQuantificationMethod);
        }

        /// <summary>
        /// Creates a <see cref="IEventDefinitionBuilder"/> instance.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="category">The event category.</param>
        /// <param name="name">The event name.</param>
        /// <param name="eventQuantificationMethod">The event quantification method.</param>
        /// <param name="occurrenceQuantificationMethod">The occurrence quantification method.</param>
        /// <returns>A <see cref="IEventDefinitionBuilder"/> instance.</returns>
        public static IEventDefinitionBuilder Create(Guid id, EventCategory category, LocalizableString name, IEventQuantificationMethod eventQuantificationMethod, IEventOccurrenceQuantificationMethod occurrenceQuantificationMethod)
        {
            ValidationHelper.IsValidId(id, "id");
            ValidationHelper.IsDefined(category, "category");
            ValidationHelper.IsNotNullOrWhiteSpace(name, "name");
            ValidationHelper.IsNotNull(eventQuantificationMethod, "eventQuantificationMethod");
            ValidationHelper.IsNotNull(occurrenceQuantificationMethod, "occurrenceQuantificationMethod");

            // This returns a builder, not a definition: nothing enters the registry until Register
            // is called on the builder.
            return EventDefinitionBuilder.Create(id, category, name, eventQuantificationMethod, occurrenceQuantificationMethod);
        }

        /// <summary>
        /// For this return to compile, LocalizableString must convert implicitly to string; the
        /// result is whatever that conversion yields.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
        #endregion

        #region Internal methods
        /// <summary>
        /// The duplicate check and the construction happen inside one lock, so two threads
        /// registering the same id cannot both succeed. The second one gets an
        /// InvalidOperationException, and no definition is built for it.
        /// </summary>
        internal static EventDefinition Register(EventDefinitionBuilder builder)
        {
            ValidationHelper.IsNotNull(builder, "builder");

            lock (registeredDefinitions)
            {
                if (registeredDefinitions.ContainsKey(builder.Id))
                {
                    throw new InvalidOperationException(StringHelper.FormatCurrentCulture(EventsResources.EventDefinitionAlreadyRegistered, builder.Id));
                }

                var definition = new EventDefinition(builder);
                registeredDefinitions.Add(builder.Id, definition);

                return definition;
            }
        }

        /// <summary>
        /// A missing id throws InvalidOperationException instead of returning null, so callers
        /// never receive a null definition.
        /// </summary>
        internal static EventDefinition FromId(Guid id)
        {
            ValidationHelper.IsValidId(id, "id");

            lock (registeredDefinitions)
            {
                EventDefinition value;

                if (!registeredDefinitions.TryGetValue(id, out value))
                {
                    throw new InvalidOperationException(StringHelper.FormatCurrentCulture(EventsResources.EventDefinitionNotFound, id));
                }

                return value;
            }
        }

        /// <summary>
        /// After clearing, every id is free for Register again. Definitions already handed out stay
        /// usable, but Registered no longer lists them and FromId no longer finds them.
        /// </summary>
        internal static void ResetDefinitions()
        {
            lock (registeredDefinitions)
            {
                registeredDefinitions.Clear();
            }
        }
        #endregion
    }
}
