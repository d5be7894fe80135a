using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace FendaVia.Em2s.Execution
{
    /// <summary>
    /// A read-only view over a list of entities; it shows later changes of that list.
    /// </summary>
    public sealed class ReadOnlyEntitiesCollection : ReadOnlyCollection<EntityBase>, IReadOnlyEntitiesCollection
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ReadOnlyEntitiesCollection"/> class.
        /// </summary>
        /// <param name="entities">The list to wrap.</param>
        public ReadOnlyEntitiesCollection(IList<EntityBase> entities)
            : base(entities)
        {
        }
    }
}
