using System;
using FendaVia.Em2s.Execution;

namespace FendaVia.Em2s.Model
{
    /// <summary>
    /// Holds the entities of the model.
    /// </summary>
    public interface IEntityStore
    {
        /// <summary>
        /// Gets all entities.
        /// </summary>
        IReadOnlyEntitiesCollection Entities { get; }

        /// <summary>
        /// Gets the simulation (configuration version) the entities belong to.
        /// </summary>
        Simulation Simulation { get; }

        /// <summary>
        /// Gets the entity with the given id, or <see langword="null"/> when there is none of type <typeparamref name="T"/>.
        /// </summary>
        T GetEntity<T>(Guid id) where T : EntityBase;
    }
}
