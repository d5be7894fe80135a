namespace FendaVia.Em2s.Events
{
    using System;

    /// <summary>
    /// Informations about an event that occured.
    /// </summary>
    public class EventHistoryEntry
    {
        /// <summary>
        /// The <see cref="EventHistoryEntry"/> <see cref="DateTime"/> field.
        /// </summary>
        private readonly DateTime dateTime;

        /// <summary>
        /// The <see cref="EventHistoryEntry"/> <see cref="UserName"/> field.
        /// </summary>
        private readonly string userName;

        /// <summary>
        /// The <see cref="EventHistoryEntry"/> <see cref="Comments"/> field.
        /// </summary>
        private readonly string comments;

        /// <summary>
        /// The <see cref="EventHistoryEntry"/> <see cref="Action"/> field.
        /// </summary>
        private readonly LocalizableString action;

        /// <summary>
        /// The <see cref="EventHistoryEntry"/> <see cref="Source"/> field.
        /// </summary>
        private readonly EventSource source;

        /// <summary>
        /// Initializes a new instance of the <see cref="EventHistoryEntry"/> class.
        /// </summary>
        /// <param name="dateTime">
        /// The strategy moment.
        /// </param>
        /// <param name="userName">
        /// Strategy user name.
        /// </param>
        /// <param name="comments">
        /// Strategy/user comments.
        /// </param>
        /// <param name="action">
        /// The event action.
        /// </param>
        /// <param name="source">
        /// The event source.
        /// </param>
        public EventHistoryEntry(
            DateTime dateTime,
            string userName,
            string comments,
            LocalizableString action,
            EventSource source)
        {
            // Validate parameters.
            ValidationHelper.IsUtcDateTime(dateTime, "dateTime");
            // Only whole-second times are accepted, so a value read from a clock with sub-second
            // precision has to be truncated first or this check rejects it.
            ValidationHelper.HasNoMillisecond(dateTime, "dateTime");
            // An empty or whitespace-only user name is rejected, so an automatic process must
            // still pass a name here.
            ValidationHelper.IsNotNullOrWhiteSpace(userName, "userName");
            // Comments may be empty but not null, so readers of Comments can skip the null check.
            ValidationHelper.IsNotNull(comments, "comments");
            ValidationHelper.IsNotNull(action, "action");
            // An EventSource value cast from an integer outside the defined members is rejected
            // here.
            ValidationHelper.IsDefined(source, "source");

            // Initialise this instance.
            this.dateTime = dateTime;
            // Every check runs before any field is set, so a failing argument leaves no partly
            // built entry behind.
            this.userName = userName;
            this.comments = comments;
            // Only the reference is stored, so the entry stays unchanged only as far as the given
            // LocalizableString does.
            this.action = action;
            this.source = source;
        }

        /// <summary>
        /// Gets the event occurence date time.
        /// </summary>
        /// <value>
        /// The event occurence date time.
        /// </value>
        public DateTime DateTime
        {
            // Always UTC with zero milliseconds, as enforced in the constructor; convert to local
            // time only for display.
            get { return this.dateTime; }
        }

        /// <summary>
        /// Gets the strategy/user comments.
        /// </summary>
        /// <value>
        /// The strategy/user comments.
        /// </value>
        public string Comments
        {
            get { return this.comments; }
        }

        /// <summary>
        /// Gets the strategy user name.
        /// </summary>
        /// <value>
        /// The strategy user name.
        /// </value>
        public string UserName
        {
            get { return this.userName; }
        }

        /// <summary>
        /// Gets the event action.
        /// </summary>
        /// <value>
        /// The event action.
        /// </value>
        public LocalizableString Action
        {
            get { return this.action; }
        }

        /// <summary>
        /// Gets the event source.
        /// </summary>
        /// <value>
        /// The event source.
        /// </value>
        public EventSource Source
        {
            get { return this.source; }
        }
    }
}
