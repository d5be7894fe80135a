using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.Contracts;
using System.Linq;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Em2s.Events
{
    /// <summary>
    /// Represents the <see cref="EventManager"/> configuration.
    /// </summary>
    public sealed class EventManagerConfiguration
    {
        #region Private fields

        /// <summary>
        /// Registration order is kept here; the read-only Sources view wraps this same list, so
        /// callers see every later addition.
        /// </summary>
        private readonly IList<EventDataGeneratorSource> sources;
        private readonly ReadOnlyCollection<EventDataGeneratorSource> sourcesCollection;
        /// <summary>
        /// Lookup index keyed by definition, then by entity id, so GetSource avoids a scan;
        /// AddSource keeps it in step with the sources list.
        /// </summary>
        private readonly IDictionary<EventDefinition, IDictionary<Guid, EventDataGeneratorSource>> sourcesByDefinitions;

        private IEventComputeManagerEventCreationStrategy eventCreationStrategy;

        private bool isFrozen;

        #endregion Private fields

        #region Public constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="EventManagerConfiguration"/> class.
        /// </summary>
        public EventManagerConfiguration()
        {
            sources = new List<EventDataGeneratorSource>();
            sourcesCollection = new ReadOnlyCollection<EventDataGeneratorSource>(sources);
            // Until RegisterEventCreationStrategy replaces it, the default strategy opens a new
            // event unless the current one still has the New status.
            eventCreationStrategy = new DefaultEventComputeManagerEventCreationStrategy();
            sourcesByDefinitions = new Dictionary<EventDefinition, IDictionary<Guid, EventDataGeneratorSource>>();
        }

        #endregion Public constructors

        #region Public properties

        /// <summary>
        /// Gets registered sources.
        /// </summary>
        public ReadOnlyCollection<EventDataGeneratorSource> Sources
        {
            get
            {
                return sourcesCollection;
            }
        }

        /// <summary>
        /// Gets the event creation strategy of the event compute manager.
        /// </summary>
        public IEventComputeManagerEventCreationStrategy EventCreationStrategy
        {
            get
            {
                return eventCreationStrategy;
            }
        }

        #endregion Public properties

        #region Public Methods

        /// <summary>
        /// Registers a source.
        /// </summary>
        /// <param name="definition">The event definition.</param>
        /// <param name="dataGenerator">The Event Data Generator</param>
        /// <param name="entity">The entity.</param>
        /// <returns>a registered event data generator source.</returns>
        public IEventDataGeneratorSource RegisterSource(EventDefinition definition, IEventDataGenerator dataGenerator, EntityBase entity)
        {
            ValidationHelper.IsNotNull(definition, "definition");
            ValidationHelper.IsNotNull(dataGenerator, "dataGenerator");
            // Each definition and entity pair may be registered only once; a second registration
            // throws ArgumentException before the source is built.
            ContractReboot.Requires<ArgumentException>(ContractReboot.ForAll(this.Sources, s => s.Definition != definition || s.Entity != entity), null);
            ValidationHelper.IsNotNull(entity, "entity");
            // Registration is refused once Freeze has been called, so the set of sources cannot
            // change while the manager uses it.
            CheckObjectState();

            // A plain source gets a fresh default generator configuration; RegisterPeriodicSource
            // takes the caller's periodic configuration instead.
            var source = new EventDataGeneratorSource(definition, dataGenerator, entity, new EventDataGeneratorConfiguration());
            this.AddSource(source);
            return source;
        }

        /// <summary>
        /// Registers a periodic source.
        /// </summary>
        /// <param name="definition">The event definition.</param>
        /// <param name="dataGenerator">The Event Data Generator</param>
        /// <param name="entity">The entity.</param>
        /// <param name="configuration">The event data generator configuration.</param>
        /// <returns>a registered event data generator source.</returns>
        public IEventDataGeneratorSource RegisterPeriodicSource(EventDefinition definition, IEventDataGenerator dataGenerator, EntityBase entity, PeriodicEventDataGeneratorConfiguration configuration)
        {
            ValidationHelper.IsNotNull(definition, "definition");
            ValidationHelper.IsNotNull(dataGenerator, "dataGenerator");
            ContractReboot.Requires<ArgumentException>(ContractReboot.ForAll(this.Sources, s => s.Definition != definition || s.Entity != entity), null);
            ValidationHelper.IsNotNull(entity, "entity");
            ValidationHelper.IsNotNull(configuration, "configuration");
            CheckObjectState();

            var source = new EventDataGeneratorSource(definition, dataGenerator, entity, configuration);
            this.AddSource(source);
            return source;
        }

        /// <summary>
        /// Registers an Event Creation Strategy.
        /// </summary>
        /// <param name="eventCreationStrategy">The event creation strategy.</param>
        public void RegisterEventCreationStrategy(IEventComputeManagerEventCreationStrategy eventCreationStrategy)
        {
            ValidationHelper.IsNotNull(eventCreationStrategy, "eventCreationStrategy");
            // The strategy can be swapped only before Freeze, like the sources.
            CheckObjectState();

            this.eventCreationStrategy = eventCreationStrategy;
        }

        /// <summary>
        /// Finds the registered sources which depends on the specified <paramref name="timeSeries"/>.
        /// </summary>
        /// <param name="timeSeries">A time series.</param>
        /// <returns>An event data generator source registered, which depends on the specified <paramref name="timeSeries"/>.</returns>
        public IReadOnlyList<EventDataGeneratorSource> FindSourceDependenciesBy(TimeSeriesBase timeSeries)
        {
            ValidationHelper.IsNotNull(timeSeries, "timeSeries");

            var sources = new List<EventDataGeneratorSource>();

            foreach (var source in this.Sources)
            {
                if (source.TimeSeriesDepencencies.Any(dependency => dependency.TimeSeries == timeSeries))
                {
                    sources.Add(source);
                }
            }

            return sources;
        }

        /// <summary>
        /// Returns null rather than throwing when the definition or the entity id has no registered
        /// source. Entities are matched by Id, not by reference.
        /// </summary>
        internal EventDataGeneratorSource GetSource(EventDefinition definition, EntityBase entity)
        {
            ValidationHelper.IsNotNull(definition, "definition");
            ValidationHelper.IsNotNull(entity, "entity");

            IDictionary<Guid, EventDataGeneratorSource> sources;
            if (!this.sourcesByDefinitions.TryGetValue(definition, out sources))
            {
                return null;
            }

            EventDataGeneratorSource source;
            if (!sources.TryGetValue(entity.Id, out source))
            {
                return null;
            }

            return source;
        }

        #endregion Public Methods

        #region Internal Methods

        /// <summary>
        /// One-way switch with no reset: after this every registration method throws
        /// InvalidOperationException.
        /// </summary>
        internal void Freeze()
        {
            this.isFrozen = true;
        }

        /// <summary>
        /// The index is filled before the list, so a duplicate entity id under the same definition
        /// throws from Dictionary.Add and leaves the list unchanged.
        /// </summary>
        private void AddSource(EventDataGeneratorSource source)
        {
            // Update sourcesByDefinitions
            IDictionary<Guid, EventDataGeneratorSource> sources;
            if (!this.sourcesByDefinitions.TryGetValue(source.Definition, out sources))
            {
                sources = new Dictionary<Guid, EventDataGeneratorSource>();
                this.sourcesByDefinitions.Add(source.Definition, sources);
            }

            // Keyed by entity id, so two entity objects with the same Id count as one source for
            // this definition.
            sources.Add(source.Entity.Id, source);

            // Update sources.
            this.sources.Add(source);
        }

        #endregion Internal Methods

        #region Private Methods

        private void CheckObjectState()
        {
            if (this.isFrozen)
            {
                throw new InvalidOperationException(EventsResources.EventManagerConfigurationFrozen);
            }
        }

        #endregion Private Methods

        #region Nested type: DefaultEventComputeManagerEventCreationStrategy

        /// <summary>
        /// Provides a default strategy for creation of events.
        /// </summary>
        private class DefaultEventComputeManagerEventCreationStrategy : IEventComputeManagerEventCreationStrategy
        {
            #region Implementation of IEventComputeManagerEventCreationStrategy

            /// <summary>
            /// Indicates if a new event should be created when detecting a new occurrence, 
            /// regardless of whether we have an open event or not
            /// </summary>
            public bool ShouldCreateNewEvent(Event currentEvent, DateTime newOccurrenceStartTime)
            {
                ValidationHelper.IsNotNull(currentEvent, "currentEvent");
                ValidationHelper.IsUtcDateTime(newOccurrenceStartTime, "newOccurrenceStartTime");
                ValidationHelper.HasNoMillisecond(newOccurrenceStartTime, "newOccurrenceStartTime");

                // Only an event still in the New status absorbs the next occurrence; any other
                // status makes the caller open a new event.
                if (currentEvent.Status == EventStatus.New)
                {
                    return false;
                }

                return true;
            }

            #endregion
        }

        #endregion Nested type: DefaultEventComputeManagerEventCreationStrategy
    }
}
