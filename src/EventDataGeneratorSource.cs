using FendaVia.Em2s.TimeSeries;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace FendaVia.Em2s.Events
{
    /// <summary>
    /// Represents an object that will be used by <see cref="EventDataGenerationEngine"/>.
    /// </summary>
    public sealed class EventDataGeneratorSource : IEventDataGeneratorSource
    {
        private readonly EventDefinition definition;
        private readonly IEventDataGenerator dataGenerator;
        private readonly EntityBase entity;
        private readonly EventDataGeneratorConfigurationBase configuration;
        /// <summary>
        /// Mutable list behind a read-only wrapper: dependencies added through the interface show
        /// up in TimeSeriesDepencencies without copying.
        /// </summary>
        private readonly IList<EventDataGeneratorSourceTimeSeriesDependency> timeSeriesDependencies;
        private readonly ReadOnlyCollection<EventDataGeneratorSourceTimeSeriesDependency> timeSeriesDependenciesCollection;

        /// <summary>
        /// Initializes a instance of the <see cref="EventDataGeneratorSource"/> class.
        /// </summary>
        /// <param name="definition">The <see cref="EventDefinition"/>.</param>
        /// <param name="dataGenerator">The <see cref="IEventDataGenerator"/> instance.</param>
        /// <param name="entity">The <see cref="EntityBase"/> instance.</param>
        /// <param name="configuration">The <see cref="EventDataGeneratorConfigurationBase"/> instance.</param>
        public EventDataGeneratorSource(EventDefinition definition, IEventDataGenerator dataGenerator, EntityBase entity, EventDataGeneratorConfigurationBase configuration)
        {
            ValidationHelper.IsNotNull(definition, "definition");
            ValidationHelper.IsNotNull(dataGenerator, "dataGenerator");
            ValidationHelper.IsNotNull(entity, "entity");
            ValidationHelper.IsNotNull(configuration, "configuration");

            this.definition = definition;
            this.dataGenerator = dataGenerator;
            this.entity = entity;
            this.configuration = configuration;

            timeSeriesDependencies = new List<EventDataGeneratorSourceTimeSeriesDependency>();
            timeSeriesDependenciesCollection = new ReadOnlyCollection<EventDataGeneratorSourceTimeSeriesDependency>(timeSeriesDependencies);
        }

        /// <summary>
        /// Gets the <see cref="EventDefinition"/> instance.
        /// </summary>
        public EventDefinition Definition
        {
            get
            {
                return definition;
            }
        }

        /// <summary>
        /// Gets the <see cref="IEventDataGenerator"/> instance.
        /// </summary>
        public IEventDataGenerator DataGenerator
        {
            get
            {
                return dataGenerator;
            }
        }

        /// <summary>
        /// Gets the <see cref="EntityBase"/> instance.
        /// </summary>
        public EntityBase Entity
        {
            get
            {
                return entity;
            }
        }

        /// <summary>
        /// Gets the <see cref="EventDataGeneratorConfigurationBase"/> instance.
        /// </summary>
        public EventDataGeneratorConfigurationBase Configuration
        {
            get
            {
                return configuration;
            }
        }

        /// <summary>
        /// Gets whether it's periodic or no.
        /// </summary>
        public bool IsPeriodic
        {
            get
            {
                // Periodic is decided only by the configuration's runtime type; any other
                // configuration counts as non-periodic.
                return configuration is PeriodicEventDataGeneratorConfiguration;
            }
        }

        /// <summary>
        /// Gets a collection of <see cref="EventDataGeneratorSourceTimeSeriesDependency"/>.
        /// </summary>
        public ReadOnlyCollection<EventDataGeneratorSourceTimeSeriesDependency> TimeSeriesDepencencies
        {
            get
            {
                return timeSeriesDependenciesCollection;
            }
        }

        /// <summary>
        /// Gets the source name.
        /// </summary>
        internal string Name
        {
            get
            {
                // Example: entity "Pump1" and definition "Overflow" give "[Pump1].[Overflow]"; it
                // is used in log and fault messages.
                return StringHelper.FormatCurrentCulture("[{0}].[{1}]", Entity.Name, Definition.Name);
            }
        }

        /// <summary>
        /// Gets the display name of the <see cref="EventDataGeneratorSource"/>.
        /// </summary>
        /// <returns>The display name.</returns>
        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Explicit interface member, so dependencies can only be registered through
        /// IEventDataGeneratorSource.
        /// </summary>
        IEventDataGeneratorSourceTimeSeriesDependency IEventDataGeneratorSource.DependsOnTimeSeries(TimeSeriesBase timeSeries)
        {
            ValidationHelper.IsNotNull(timeSeries, "timeSeries");

            // Series are matched by reference; registering the same series instance twice throws,
            // and the message names both series and source.
            if (timeSeriesDependencies.Any(timeSeriesDependency => timeSeriesDependency.TimeSeries == timeSeries))
            {
                throw new ArgumentException(StringHelper.FormatCurrentUICulture(EventsResources.TimeSeriesDependencyAlreadyRegistered, timeSeries.Name, Definition.Name, Entity.Name, timeSeries.Id, Definition.Id, Entity.Id));
            }

            var dependency = new EventDataGeneratorSourceTimeSeriesDependency(timeSeries);
            timeSeriesDependencies.Add(dependency);

            return dependency;
        }
    }
}
