/*
 * Collects the settings of an event definition before it is registered. A Create method validates
 * the required values and returns a builder whose severity methods start at the Warning standards
 * and whose relative quantification flag starts false. The With methods overwrite those settings
 * and return the same builder, so calls can be chained. Register then passes the builder to
 * EventDefinition.Register, which checks the id against the registry and copies the builder's
 * values into a new definition.
 */
using System;

namespace FendaVia.Em2s.Events
{
    internal sealed class EventDefinitionBuilder : IEventDefinitionBuilder
    {
        #region Fields
        private readonly Guid id;
        private readonly EventCategory category;
        #region Obsolete
        [Obsolete("The concept of event type has been removed and should not be used.")]
        private readonly EventType type;
        #endregion
        private readonly IEventQuantificationMethod eventQuantificationMethod;
        private readonly IEventOccurrenceQuantificationMethod occurrenceQuantificationMethod;

        private LocalizableString name;
        /// <summary>
        /// Together with isRelativeQuantification, these are the only fields the With methods
        /// change. Each call replaces the previous value, so the last call before Register decides
        /// what the definition gets.
        /// </summary>
        private IEventSeverityMethod severityMethod;
        private IEventOccurrenceSeverityMethod occurrenceSeverityMethod;
        private bool isRelativeQuantification;
        #endregion

        #region Constructors
        [Obsolete("The concept of event type has been removed, use the EventDefinitionBuilder(Guid, EventCategory, LocalizableString, IEventQuantificationMethod, IEventOccurrenceQuantificationMethod) method instead.")]
        private EventDefinitionBuilder(Guid id, EventCategory category, EventType type, LocalizableString name, IEventQuantificationMethod eventQuantificationMethod, IEventOccurrenceQuantificationMethod occurrenceQuantificationMethod)
        {
            ValidationHelper.IsValidId(id, "id");
            ValidationHelper.IsDefined(category, "category");
            ValidationHelper.IsNotNull(type, "type");
            ValidationHelper.IsNotNullOrWhiteSpace(name, "name");
            ValidationHelper.IsNotNull(eventQuantificationMethod, "eventQuantificationMethod");
            ValidationHelper.IsNotNull(occurrenceQuantificationMethod, "occurrenceQuantificationMethod");

            this.id = id;
            this.category = category;
            this.type = type;
            this.name = name;
            this.eventQuantificationMethod = eventQuantificationMethod;
            this.occurrenceQuantificationMethod = occurrenceQuantificationMethod;
            // These defaults apply when no With call supplies a severity method, so a definition
            // registered right after Create still has non-null severity methods.
            severityMethod = StandardEventSeverityMethods.Warning;
            occurrenceSeverityMethod = StandardOccurrenceSeverityMethods.Warning;
        }

        /// <summary>
        /// The constructor is private, so Create is the only way to get a builder. It repeats the
        /// checks Create already made, so the rules also hold if another member of this class calls
        /// it directly.
        /// </summary>
        private EventDefinitionBuilder(Guid id, EventCategory category, LocalizableString name, IEventQuantificationMethod eventQuantificationMethod, IEventOccurrenceQuantificationMethod occurrenceQuantificationMethod)
        {
            ValidationHelper.IsValidId(id, "id");
            ValidationHelper.IsDefined(category, "category");
            ValidationHelper.IsNotNullOrWhiteSpace(name, "name");
            ValidationHelper.IsNotNull(eventQuantificationMethod, "eventQuantificationMethod");
            ValidationHelper.IsNotNull(occurrenceQuantificationMethod, "occurrenceQuantificationMethod");

            this.id = id;
            this.category = category;
            this.name = name;
            this.eventQuantificationMethod = eventQuantificationMethod;
            this.occurrenceQuantificationMethod = occurrenceQuantificationMethod;
            severityMethod = StandardEventSeverityMethods.Warning;
            occurrenceSeverityMethod = StandardOccurrenceSeverityMethods.Warning;
        }
        #endregion

        #region Properties
        public Guid Id
        {
            get
            {
                return id;
            }
        }

        public EventCategory Category
        {
            get
            {
                return category;
            }
        }

        /// <summary>
        /// Gets the human readable name.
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

        public IEventSeverityMethod SeverityMethod
        {
            get
            {
                return severityMethod;
            }
        }

        public IEventOccurrenceSeverityMethod OccurrenceSeverityMethod
        {
            get
            {
                return occurrenceSeverityMethod;
            }
        }

        public bool IsRelativeQuantification
        {
            get
            {
                return isRelativeQuantification;
            }
        }
        #endregion

        #region Public methods
        [Obsolete("The concept of event type has been removed, use the Create(Guid, EventCategory, LocalizableString, IEventQuantificationMethod, IEventOccurrenceQuantificationMethod) method instead.")]
        public static IEventDefinitionBuilder Create(Guid id, EventCategory category, EventType type, LocalizableString name, IEventQuantificationMethod eventQuantificationMethod, IEventOccurrenceQuantificationMethod occurrenceQuantificationMethod)
        {
            ValidationHelper.IsValidId(id, "id");
            ValidationHelper.IsDefined(category, "category");
            ValidationHelper.IsNotNull(type, "type");
            ValidationHelper.IsNotNullOrWhiteSpace(name, "name");
            ValidationHelper.IsNotNull(eventQuantificationMethod, "eventQuantificationMethod");
            ValidationHelper.IsNotNull(occurrenceQuantificationMethod, "occurrenceQuantificationMethod");

            return new EventDefinitionBuilder(id, category, type, name, eventQuantificationMethod, occurrenceQuantificationMethod);
        }

        /// <summary>
        /// Returning the interface lets code outside the assembly use the fluent methods without
        /// seeing this internal class.
        /// </summary>
        public static IEventDefinitionBuilder Create(Guid id, EventCategory category, LocalizableString name, IEventQuantificationMethod eventQuantificationMethod, IEventOccurrenceQuantificationMethod occurrenceQuantificationMethod)
        {
            ValidationHelper.IsValidId(id, "id");
            ValidationHelper.IsDefined(category, "category");
            ValidationHelper.IsNotNullOrWhiteSpace(name, "name");
            ValidationHelper.IsNotNull(eventQuantificationMethod, "eventQuantificationMethod");
            ValidationHelper.IsNotNull(occurrenceQuantificationMethod, "occurrenceQuantificationMethod");

            return new EventDefinitionBuilder(id, category, name, eventQuantificationMethod, occurrenceQuantificationMethod);
        }

        #region IEventDefinitionBuilder
        /// <summary>
        /// A builder can be registered only once: a second call reaches the duplicate-id check in
        /// EventDefinition.Register and throws InvalidOperationException, unless ResetDefinitions
        /// ran in between.
        /// </summary>
        public EventDefinition Register()
        {
            return EventDefinition.Register(this);
        }

        /// <summary>
        /// Returning this lets calls chain, for example
        /// Create(...).WithSeverityMethod(s).WithRelativeQuantification().Register(). A null
        /// argument is rejected before the assignment, so the current value stays unchanged.
        /// </summary>
        public IEventDefinitionBuilder WithSeverityMethod(IEventSeverityMethod severityMethod)
        {
            ValidationHelper.IsNotNull(severityMethod, "severityMethod");

            this.severityMethod = severityMethod;

            return this;
        }

        /// <summary>
        /// This follows the same pattern as WithSeverityMethod: it validates, replaces the
        /// occurrence severity default, and returns the same builder.
        /// </summary>
        public IEventDefinitionBuilder WithOccurrenceSeverityMethod(IEventOccurrenceSeverityMethod occurrenceSeverityMethod)
        {
            ValidationHelper.IsNotNull(occurrenceSeverityMethod, "occurrenceSeverityMethod");

            this.occurrenceSeverityMethod = occurrenceSeverityMethod;

            return this;
        }

        /// <summary>
        /// This takes no argument and cannot be undone. Once set, the flag stays true for this
        /// builder and for any definition registered from it afterwards.
        /// </summary>
        public IEventDefinitionBuilder WithRelativeQuantification()
        {
            isRelativeQuantification = true;

            return this;
        }
        #endregion
        #endregion
    }
}
