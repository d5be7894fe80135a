using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.Contracts;
using System.Linq;

namespace FendaVia.Em2s.Events
{
    /// <summary>
    /// Represents information about the computed values of a <see cref="EventDataGeneratorSource"/> during an <see cref="EventDataGenerationEngine"/> computation.
    /// </summary>
    public sealed class EventDataGeneratorComputedSource
    {
        private readonly EventDataGeneratorSource source;
        private readonly DateTime startTime;
        private readonly DateTime endTime;
        private readonly ReadOnlyCollection<Event> added;
        private readonly ReadOnlyCollection<Event> updated;
        private readonly ReadOnlyCollection<Event> deleted;

        /// <summary>
        /// Initializes a instance of the <see cref="EventDataGeneratorComputedSource"/> class.
        /// </summary>
        /// <param name="source">The <see cref="EventDataGeneratorSource"/>.</param>
        /// <param name="startTime">The start of the event generation. This is not the same as the time used to update the database value.</param>
        /// <param name="endTime">The end of the event generation. This is not the same as the time used to update the database value.</param>
        /// <param name="added">The added <see cref="Event"/> collection.</param>
        /// <param name="updated">The updated <see cref="Event"/> collection.</param>
        /// <param name="deleted">The deleted <see cref="Event"/> collection.</param>
        public EventDataGeneratorComputedSource(EventDataGeneratorSource source, DateTime startTime, DateTime endTime, IReadOnlyList<Event> added, IReadOnlyList<Event> updated, IReadOnlyList<Event> deleted)
        {
            ValidationHelper.IsNotNull(source, "source");
            ValidationHelper.IsUtcDateTime(startTime, "startTime");
            ValidationHelper.HasNoMillisecond(startTime, "startTime");
            ValidationHelper.IsUtcDateTime(endTime, "endTime");
            ValidationHelper.HasNoMillisecond(endTime, "endTime");
            ValidationHelper.IsLessOrEqualThan(startTime, endTime);
            ValidationHelper.AllItemsAreNotNull(added, "added");
            ValidationHelper.AllItemsAreNotNull(updated, "updated");
            ValidationHelper.AllItemsAreNotNull(deleted, "deleted");
            // Every added event must already carry a non-zero Id, so it must be saved before this
            // result is built; updated and deleted events are not checked.
            ContractReboot.Requires<ArgumentException>(ContractReboot.ForAll(added, e => e.Id != 0));

            this.source = source;
            this.startTime = startTime;
            this.endTime = endTime;
            // The three lists are copied, so later changes to the caller's lists do not change
            // this result.
            this.added = new ReadOnlyCollection<Event>(added.ToList());
            this.updated = new ReadOnlyCollection<Event>(updated.ToList());
            this.deleted = new ReadOnlyCollection<Event>(deleted.ToList());
        }

        /// <summary>
        /// Gets the start of the event generation. This is not the same as the time used to update the database value.
        /// </summary>
        public DateTime StartTime
        {
            get
            {
                return startTime;
            }
        }

        /// <summary>
        /// Gets the end of the event generation. This is not the same as the time used to update the database value.
        /// </summary>
        public DateTime EndTime
        {
            get
            {
                return endTime;
            }
        }

        /// <summary>
        /// Gets the <see cref="EventDataGeneratorSource"/>.
        /// </summary>
        public EventDataGeneratorSource Source
        {
            get
            {
                return source;
            }
        }

        /// <summary>
        /// Gets the added <see cref="Event"/> collection.
        /// </summary>
        public ReadOnlyCollection<Event> Added
        {
            get
            {
                return added;
            }
        }

        /// <summary>
        /// Gets the updated <see cref="Event"/> collection.
        /// </summary>
        public ReadOnlyCollection<Event> Updated
        {
            get
            {
                return updated;
            }
        }

        /// <summary>
        /// Gets the deleted <see cref="Event"/> collection.
        /// </summary>
        public ReadOnlyCollection<Event> Deleted
        {
            get
            {
                return deleted;
            }
        }

        /// <summary>
        /// Gets the display name of the <see cref="EventDataGeneratorComputedSource"/>.
        /// </summary>
        /// <returns>The display name.</returns>
        public override string ToString()
        {
            // Uses the current culture, so the printed times follow the culture's date format.
            return StringHelper.FormatCurrentCulture("{0}: {1} => {2}", Source.Name, StartTime, EndTime);
        }
    }
}
