using System;
using System.Collections.Generic;
using FendaVia.Em2s.Execution;

namespace FendaVia.Em2s.Model
{
    /// <summary>
    /// An in-memory entity store: the host adds its entities, then hands the store to the application.
    /// Add entities before the store is read from several threads.
    /// </summary>
    public sealed class EntityStore : IEntityStore
    {
        private readonly Simulation simulation;
        private readonly List<EntityBase> entities = new List<EntityBase>();
        private readonly Dictionary<Guid, EntityBase> entitiesById = new Dictionary<Guid, EntityBase>();
        private readonly ReadOnlyEntitiesCollection readOnlyEntities;

        /// <summary>
        /// Initializes a new instance of the <see cref="EntityStore"/> class.
        /// </summary>
        /// <param name="configurationVersionId">The configuration version id of the simulation (greater than 0).</param>
        public EntityStore(int configurationVersionId)
        {
            this.simulation = new Simulation(configurationVersionId);
            this.readOnlyEntities = new ReadOnlyEntitiesCollection(entities);
        }

        /// <summary>
        /// Gets all entities, in the order they were added.
        /// </summary>
        public IReadOnlyEntitiesCollection Entities
        {
            get { return readOnlyEntities; }
        }

        /// <summary>
        /// Gets the simulation.
        /// </summary>
        public Simulation Simulation
        {
            get { return simulation; }
        }

        /// <summary>
        /// Adds an entity; its id must not be in the store already.
        /// </summary>
        public void Add(EntityBase entity)
        {
            ValidationHelper.IsNotNull(entity, nameof(entity));

            entitiesById.Add(entity.Id, entity);
            entities.Add(entity);
        }

        /// <summary>
        /// Gets the entity with the given id, or <see langword="null"/> when there is none of type <typeparamref name="T"/>.
        /// </summary>
        public T GetEntity<T>(Guid id) where T : EntityBase
        {
            return entitiesById.TryGetValue(id, out var entity) ? entity as T : null;
        }
    }
}
