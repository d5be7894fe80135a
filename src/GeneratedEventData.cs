using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace FendaVia.Em2s.Events
{
    /// <summary>
    /// Represents an aggregate building block that encapsulates <see cref="EventData" /> generated from all types of <see cref="EventDataGenerator" />.
    /// </summary>
    public sealed class GeneratedEventData
    {
        #region Fields

        private readonly ReadOnlyCollection<GeneratedEventDataSource> sources;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="GeneratedEventData" /> class.
        /// </summary>
        /// <param name="sources">The sources.</param>
        public GeneratedEventData(IReadOnlyList<GeneratedEventDataSource> sources)
        {
            ValidationHelper.AllItemsAreNotNull(sources, "sources");

            // The sources are copied into an array, so the caller's list can change afterwards
            // without affecting this instance.
            this.sources = new ReadOnlyCollection<GeneratedEventDataSource>(sources.ToArray());
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the collection of sources from which events have been generated.
        /// </summary>
        /// <value>
        /// The sources.
        /// </value>
        public ReadOnlyCollection<GeneratedEventDataSource> Sources
        {
            get { return sources; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Retrieves a collection of <see cref="EventData" /> from a specific <see cref="EventDataGeneratorSource" />.
        /// </summary>
        /// <param name="source">The source from which <see cref="EventData" /> have been generated.</param>
        /// <returns>A collection of <see cref="EventData" />.</returns>
        public IReadOnlyList<EventData> Get(EventDataGeneratorSource source)
        {
            ValidationHelper.IsNotNull(source, "source");

            return Get(source.Definition, source.Entity);
        }

        /// <summary>
        /// Retrieves a collection of <see cref="EventData" /> from a specific <see cref="EventDefinition" /> and <see cref="EntityBase" />.
        /// </summary>
        /// <param name="definition">The definition from which <see cref="EventData" /> have been generated.</param>
        /// <param name="entity">The entity from which <see cref="EventData" /> have been generated.</param>
        /// <returns>A collection of <see cref="EventData" />.</returns>
        public IReadOnlyList<EventData> Get(EventDefinition definition, EntityBase entity)
        {
            ValidationHelper.IsNotNull(definition, "definition");
            ValidationHelper.IsNotNull(entity, "entity");

            // The definition and entity are matched by reference. More than one source for the
            // same pair makes SingleOrDefault throw, and no match throws ArgumentException below.
            var results = sources.SingleOrDefault(d => d.Definition == definition && d.Entity == entity);
            if (results == null)
            {
                throw new System.ArgumentException(StringHelper.FormatCurrentCulture(EventsResources.NoEventDataFoundForEventDefinition, definition.Name, entity.Mnemonic));
            }

            return results;
        }

        #endregion
    }
}
