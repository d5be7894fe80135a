using System.Collections.Generic;

namespace FendaVia.Em2s.Execution
{
    /// <summary>
    /// A read-only collection of entities.
    /// </summary>
    public interface IReadOnlyEntitiesCollection : IReadOnlyCollection<EntityBase>
    {
    }
}
