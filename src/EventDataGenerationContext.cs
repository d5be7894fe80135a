using FendaVia.Em2s.Execution;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace FendaVia.Em2s.Events
{
    /// <summary>
    /// Represents a context with information about the <see cref="EventDataGenerationEngine"/> computation.
    /// </summary>
    public sealed class EventDataGenerationContext
    {
        private readonly IExecutionApplication application;
        private readonly ReadOnlyCollection<EventDataGenerationContextSource> sources;
        private readonly EventComputeOptions computeOptions;

        /// <summary>
        /// Initializes a instance of the <see cref="EventDataGenerationContext"/> class.
        /// </summary>
        /// <param name="application">The <see cref="IExecutionApplication"/>.</param>
        /// <param name="computeOptions">The <see cref="EventComputeOptions"/>.</param>
        /// <param name="sources">The <see cref="EventDataGenerationContextSource"/> sources.</param>
        public EventDataGenerationContext(IExecutionApplication application, EventComputeOptions computeOptions, IReadOnlyList<EventDataGenerationContextSource> sources)
        {
            ValidationHelper.IsNotNull(application, "application");
            ValidationHelper.IsNotNull(computeOptions, "computeOptions");
            // Items must be non-null; the list is copied into an array so later changes to the
            // caller's list are not seen here.
            ValidationHelper.AllItemsAreNotNull(sources, "sources");

            this.application = application;
            this.computeOptions = computeOptions;
            // Copying the sources fixes the set of sources for the life of this context, even if
            // the caller's list changes.
            this.sources = new ReadOnlyCollection<EventDataGenerationContextSource>(sources.ToArray());
        }

        /// <summary>
        /// Gets the element that started the event data generation.
        /// </summary>
        public ReadOnlyCollection<EventDataGenerationContextSource> Sources
        {
            get
            {
                return sources;
            }
        }

        /// <summary>
        /// Gets the application.
        /// </summary>
        public IExecutionApplication Application
        {
            get
            {
                return application;
            }
        }

        /// <summary>
        /// Gets the <see cref="EventComputeOptions"/>.
        /// </summary>
        public EventComputeOptions ComputeOptions
        {
            get
            {
                return computeOptions;
            }
        }
    }
}
