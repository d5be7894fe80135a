using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace FendaVia.Em2s.Events
{
    /// <summary>
    /// Represents an <see cref="Event" /> status transition.
    /// </summary>
    public sealed class EventStatusTransition
    {
        #region Fields

        private readonly EventStatus previousStatus;
        private readonly EventStatus nextStatus;
        private readonly ReadOnlyCollection<EventStatusChangeReason> possibleReasons;
        private readonly LocalizableString description;
        private readonly LocalizableString name;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="EventStatusTransition" /> class.
        /// </summary>
        /// <param name="name">The Event Workflow name.</param>
        /// <param name="previousStatus">The previous status.</param>
        /// <param name="nextStatus">The next status.</param>
        /// <param name="possibleReasons">The possible reasons for change the next status.</param>
        /// <param name="description">The transition description.</param>
        public EventStatusTransition(
            LocalizableString name,
            EventStatus previousStatus,
            EventStatus nextStatus,
            IReadOnlyList<EventStatusChangeReason> possibleReasons,
            LocalizableString description
        )
        {
            ValidationHelper.IsNotNull(name, "name");
            ValidationHelper.IsNotNull(previousStatus, "previousStatus");
            ValidationHelper.IsNotNull(nextStatus, "nextStatus");
            ValidationHelper.IsNotNull(description, "description");
            // A transition must change the status. A self-loop such as New => New is rejected
            // here.
            ValidationHelper.AreNotEqual(previousStatus, nextStatus);
            ValidationHelper.AllItemsAreNotNull(possibleReasons, "possibleReasons");

            this.name = name;
            this.previousStatus = previousStatus;
            this.nextStatus = nextStatus;
            // The reasons are copied into a read-only collection, so later edits to the caller's
            // list do not affect this transition. An empty list yields an empty collection.
            this.possibleReasons = possibleReasons.ToReadOnlyCollection();
            this.description = description;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the previous event status source.
        /// </summary>
        /// <value>
        /// The previous event status source.
        /// </value>
        public EventStatus PreviousStatus
        {
            get { return previousStatus; }
        }

        /// <summary>
        /// Gets the next event status source.
        /// </summary>
        /// <value>
        /// The next event status source.
        /// </value>
        public EventStatus NextStatus
        {
            get { return nextStatus; }
        }

        /// <summary>
        /// Gets the possible reasons.
        /// Returns Empty array if no possible reasons are defined.
        /// </summary>
        /// <value>
        /// The possible reasons.
        /// </value>
        public ReadOnlyCollection<EventStatusChangeReason> PossibleReasons
        {
            get { return possibleReasons; }
        }

        /// <summary>
        /// Gets the transition description.
        /// </summary>
        /// <value>
        /// The transition description.
        /// </value>
        public LocalizableString Description
        {
            get { return description; }
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public LocalizableString Name
        {
            get { return name; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // The result reads like "New => Discarded", with the names shown in the current
            // culture.
            return StringHelper.FormatCurrentCulture("{0} => {1}", PreviousStatus.Name, NextStatus.Name);
        }

        #endregion
    }
}
