/*
 * Lets a type register event data generators for given entities.
 */
using FendaVia.Em2s.Execution;

namespace FendaVia.Em2s.Events
{
    public interface IEventDependency
    {
        void InitializeEventDependencies(IReadOnlyEntitiesCollection entities, IEventDependencies dependencies);
    }
}
