/*
 * Selects configured generator sources by event definition and entity, wrapping each match in a
 * new EventComputeOptionsSourceOptions with no time overrides. Both filter collections reject null
 * items and, through EventComputeOptionsFreezableCollection, refuse any change once the criteria
 * are frozen.
 */
using FendaVia.Em2s.Collections;

namespace FendaVia.Em2s.Events
{
    public sealed class EventComputeOptionsDefinitionsCriteria : EventComputeOptionsSourcesCriteriaBase
    {
        private readonly NonNullItemCollection<EventDefinition> definitions;
        private readonly NonNullItemCollection<EntityBase> entities;

        public EventComputeOptionsDefinitionsCriteria()
        {
            definitions = new EventComputeOptionsFreezableCollection<EventDefinition>(this);
            entities = new EventComputeOptionsFreezableCollection<EntityBase>(this);
        }

        public NonNullItemCollection<EventDefinition> Definitions
        {
            get { return definitions; }
        }

        public NonNullItemCollection<EntityBase> Entities
        {
            get { return entities; }
        }

        public override IReadOnlyList<EventComputeOptionsSourceOptions> Get(EventManagerConfiguration configuration)
        {
            ValidationHelper.IsNotNull(configuration, "configuration");

            var ret = new List<EventComputeOptionsSourceOptions>();

            // With both filters empty, nothing is selected rather than everything.
            if (Definitions.Count == 0 && Entities.Count == 0)
            {
                return ret;
            }

            // A non-empty filter must contain the source's value, and when both are filled a
            // source must match both. Results follow configuration.Sources order. Example:
            // Definitions {A} with no entities keeps every source of definition A for any entity.
            foreach (var cs in configuration.Sources)
            {
                if (Definitions.Count > 0 && !Definitions.Contains(cs.Definition))
                {
                    continue;
                }

                if (Entities.Count > 0 && !Entities.Contains(cs.Entity))
                {
                    continue;
                }

                ret.Add(new EventComputeOptionsSourceOptions(cs));
            }

            return ret;
        }
    }

    /// <summary>
    /// Each mutation path checks the owning criteria's frozen state first, so insert, replace,
    /// clear and remove all throw after Freeze.
    /// </summary>
    internal sealed class EventComputeOptionsFreezableCollection<T> : NonNullItemCollection<T> where T : class
    {
        private readonly EventComputeOptionsSourcesCriteriaBase criteria;

        public EventComputeOptionsFreezableCollection(EventComputeOptionsSourcesCriteriaBase criteria)
        {
            ValidationHelper.IsNotNull(criteria, "criteria");
            this.criteria = criteria;
        }

        protected override void InsertItem(int index, T item)
        {
            criteria.CheckObjectState();
            base.InsertItem(index, item);
        }

        protected override void SetItem(int index, T item)
        {
            criteria.CheckObjectState();
            base.SetItem(index, item);
        }

        protected override void ClearItems()
        {
            criteria.CheckObjectState();
            base.ClearItems();
        }

        protected override void RemoveItem(int index)
        {
            criteria.CheckObjectState();
            base.RemoveItem(index);
        }
    }
}
