using System;
using System.Collections.ObjectModel;
using System.Diagnostics.Contracts;
using FendaVia.Em2s.Collections;

namespace FendaVia.Em2s.Events
{
    /// <summary>
    /// Provides criteria to apply when searching <see cref="Event"/> and counting.
    /// </summary>
    public abstract class EventQueryBase
    {
        #region Private fields

        private readonly Collection<EventDefinition> definitions;
        private readonly Collection<EntityBase> entities;
        private readonly Collection<EventStatus> status;
        private readonly Collection<EventSeverity> severities;
        private readonly Collection<Int32> ids;
        private EventQuerySortCriteria sortCriteria;
        private SortOrder sortOrder;
        private DateTime? startTime;
        private DateTime? endTime;

        #endregion Private fields

        #region Protected constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="EventQueryBase"/> class.
        /// </summary>
        protected EventQueryBase()
        {
            // Ids and Severities accept any value, while the other three collections reject null
            // items.
            this.ids = new Collection<Int32>();
            this.definitions = new NonNullItemCollection<EventDefinition>();
            this.entities = new NonNullItemCollection<EntityBase>();
            this.status = new NonNullItemCollection<EventStatus>();
            this.severities = new Collection<EventSeverity>();

            IncludeOccurrencesCount = true;
            IncludeUserCommentsCount = true;
        }

        #endregion Protected constructors

        #region Public properties

        /// <summary>
        /// Gets or sets the events Identifier.
        /// </summary>
        public Collection<Int32> Ids
        {
            get { return this.ids; }
        }

        /// <summary>
        /// Gets or sets a collection of event entity identifier.
        /// </summary>
        public Collection<EntityBase> Entities
        {
            get { return this.entities; }
        }

        /// <summary>
        /// Gets or sets a collection of event definition identifier.
        /// </summary>
        public Collection<EventDefinition> Definitions
        {
            get { return this.definitions; }
        }

        /// <summary>
        /// Gets or sets a collection of event status.
        /// </summary>
        public Collection<EventStatus> Status
        {
            get
            {
                return this.status;
            }
        }

        /// <summary>
        /// Gets the event severities.
        /// </summary>
        public Collection<EventSeverity> Severities
        {
            get { return this.severities; }
        }

        /// <summary>
        /// Gets or sets the start time limit of occurrences.
        /// </summary>
        public DateTime? StartTime
        {
            get
            {
                return this.startTime;
            }

            set
            {
                ValidationHelper.IsUtcDateTime(value, "value");
                ValidationHelper.HasNoMillisecond(value, "value");
                // Start and end are checked against each other, so setting the new range may need
                // the bounds set in a certain order. For example, to move 10:00-11:00 to
                // 12:00-13:00, set EndTime first.
                ContractReboot.Requires<ArgumentException>(!value.HasValue || !this.EndTime.HasValue || value.Value <= this.EndTime.Value, null);
                this.startTime = value;
            }
        }

        /// <summary>
        /// Gets or sets the end time limit of occurrences.
        /// </summary>
        public DateTime? EndTime
        {
            get
            {
                return this.endTime;
            }

            set
            {
                ValidationHelper.IsUtcDateTime(value, "value");
                ValidationHelper.HasNoMillisecond(value, "value");
                // An equal start and end is allowed and gives a single-instant range.
                ContractReboot.Requires<ArgumentException>(!value.HasValue || !this.StartTime.HasValue || this.StartTime.Value <= value.Value, null);
                this.endTime = value;
            }
        }

        /// <summary>
        /// Gets or sets the results sort criteria.
        /// </summary>
        public EventQuerySortCriteria SortCriteria
        {
            get
            {
                return this.sortCriteria;
            }

            set
            {
                ValidationHelper.IsDefined(value, "value");
                this.sortCriteria = value;
            }
        }

        /// <summary>
        /// Gets or sets the sort order.
        /// </summary>
        public SortOrder SortOrder
        {
            get
            {
                return this.sortOrder;
            }

            set
            {
                ValidationHelper.IsDefined(value, "value");
                this.sortOrder = value;
            }
        }

        /// <summary>
        /// Gets or sets the detected time period of events that should be returned by the the query.
        /// </summary>
        public IntervalTime DetectedTime { get; set; }

        /// <summary>
        /// Gets a value indicating whether to include occurrences count or not.
        /// </summary>
        /// <remarks>
        /// True by default.
        /// </remarks>
        public Boolean IncludeOccurrencesCount { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to include user comments count or not.
        /// </summary>
        /// <remarks>
        /// True by default.
        /// </remarks>
        public Boolean IncludeUserCommentsCount { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to include opened events or not.
        /// </summary>
        internal Boolean IncludeOpenedEvents { get; set; }

        #endregion Public properties
    }
}
