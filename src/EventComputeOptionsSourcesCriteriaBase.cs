/*
 * Base for source-selection criteria: Get turns the criteria into the source list, and a one-way
 * frozen flag makes CheckObjectState throw. The internal constructor limits subclasses to this
 * assembly.
 */
namespace FendaVia.Em2s.Events
{
    public abstract class EventComputeOptionsSourcesCriteriaBase
    {
        private bool isFrozen;

        public abstract IReadOnlyList<EventComputeOptionsSourceOptions> Get(EventManagerConfiguration configuration);

        internal EventComputeOptionsSourcesCriteriaBase()
        {
        }

        internal void Freeze()
        {
            isFrozen = true;
        }

        internal void CheckObjectState()
        {
            if (isFrozen)
            {
                throw new InvalidOperationException(EventsResources.EventManagerOptionFrozen);
            }
        }
    }
}
