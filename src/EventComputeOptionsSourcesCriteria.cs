/*
 * Selects an explicit list of source options instead of filtering the configuration. Get checks
 * each listed source against configuration.Sources and throws InvalidOperationException naming
 * every unconfigured one on its own line. Otherwise it returns the live collection itself, so
 * edits made before Freeze still show through. An empty list returns empty without error.
 */
using FendaVia.Em2s.Collections;
using FendaVia.Em2s.Collections.Generic;
using System.Text;

namespace FendaVia.Em2s.Events
{
    public sealed class EventComputeOptionsSourcesCriteria : EventComputeOptionsSourcesCriteriaBase
    {
        private readonly NonNullItemCollection<EventComputeOptionsSourceOptions> sources;

        public EventComputeOptionsSourcesCriteria()
        {
            sources = new EventComputeOptionsFreezableCollection<EventComputeOptionsSourceOptions>(this);
        }


        public NonNullItemCollection<EventComputeOptionsSourceOptions> Sources
        {
            get { return sources; }
        }

        public override IReadOnlyList<EventComputeOptionsSourceOptions> Get(EventManagerConfiguration configuration)
        {
            ValidationHelper.IsNotNull(configuration, "configuration");

            var unconfiguredSources = sources.Where(source => !configuration.Sources.Contains(source.Source));
            if (unconfiguredSources.Any())
            {
                var sb = new StringBuilder(EventsResources.EventDataGeneratorSourceIsNotConfigured);

                unconfiguredSources.ForEach(cs => sb.AppendLine(StringHelper.FormatCurrentCulture("- {0}", cs.Source)));

                throw new InvalidOperationException(sb.ToString());
            }

            return sources;
        }
    }
}
