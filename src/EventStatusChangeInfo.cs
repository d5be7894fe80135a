using System.Threading;

namespace FendaVia.Em2s.Events
{
    /// <summary>
    /// Represents the change info of an <see cref="EventStatus" />.
    /// </summary>
    public sealed class EventStatusChangeInfo
    {
        #region Fields

        private string userComments;
        private string userName;
        private EventStatus newStatus;
        private EventStatusChangeReason changeReason;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="EventStatusChangeInfo" /> class.
        /// </summary>
        /// <param name="newStatus">The new status.</param>
        public EventStatusChangeInfo(EventStatus newStatus)
        {
            // The comment starts empty rather than null, and the setter also rejects null, so
            // UserComments is never null. ChangeReason, by contrast, may stay null.
            userComments = string.Empty;
            this.newStatus = newStatus;
            // The user name is captured from the thread principal when the object is constructed,
            // not when it is applied. Setting UserName later overrides it, and null is rejected
            // there.
            userName = Thread.CurrentPrincipal.Identity.Name;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the name of the user.
        /// </summary>
        /// <value>
        /// The name of the user.
        /// </value>
        public string UserName
        {
            get { return userName; }
            set
            {
                ValidationHelper.IsNotNull(value, "value");
                userName = value;
            }
        }

        /// <summary>
        /// Gets or sets the user comments.
        /// </summary>
        /// <value>
        /// The user comments.
        /// </value>
        public string UserComments
        {
            get { return userComments; }
            set
            {
                ValidationHelper.IsNotNull(value, "value");
                userComments = value;
            }
        }

        /// <summary>
        /// Gets the new status.
        /// </summary>
        /// <value>
        /// The new status.
        /// </value>
        public EventStatus NewStatus
        {
            get { return newStatus; }
        }

        /// <summary>
        /// Gets or sets the status change reason.
        /// </summary>
        /// <value>
        /// The status change reason.
        /// </value>
        public EventStatusChangeReason ChangeReason
        {
            get { return changeReason; }
            set { changeReason = value; }
        }

        #endregion
    }
}
