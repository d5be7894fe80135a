using FendaVia.Em2s.Model;

namespace FendaVia.Em2s.Execution
{
    /// <summary>
    /// An execution manager over an entity store.
    /// </summary>
    public sealed class ExecutionManager : IExecutionManager
    {
        private readonly IEntityStore entityStore;

        /// <summary>
        /// Initializes a new instance of the <see cref="ExecutionManager"/> class.
        /// </summary>
        /// <param name="entityStore">The entity store.</param>
        public ExecutionManager(IEntityStore entityStore)
        {
            ValidationHelper.IsNotNull(entityStore, nameof(entityStore));
            this.entityStore = entityStore;
        }

        /// <summary>
        /// Gets the entity store.
        /// </summary>
        public IEntityStore EntityStore
        {
            get { return entityStore; }
        }
    }
}
