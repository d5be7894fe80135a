/*
 * Carries the new change reason for an event, together with a user comment and a user name, into a
 * change reason update.
 */
using System.Threading;

namespace FendaVia.Em2s.Events
{
    public class UpdateEventStatusChangeReasonInfo
    {
        /// <summary>
        /// Uses an empty comment and the name of the current thread principal's identity.
        /// </summary>
        public UpdateEventStatusChangeReasonInfo(EventStatusChangeReason changeReason)
            : this(changeReason, string.Empty, Thread.CurrentPrincipal.Identity.Name)
        {
            ValidationHelper.IsNotNull(changeReason, nameof(changeReason));
        }

        /// <summary>
        /// All three arguments must be non-null, but an empty comment or name is accepted.
        /// </summary>
        public UpdateEventStatusChangeReasonInfo(EventStatusChangeReason changeReason, string userComments, string userName)
        {
            ValidationHelper.IsNotNull(changeReason, nameof(changeReason));
            ValidationHelper.IsNotNull(userComments, nameof(userComments));
            ValidationHelper.IsNotNull(userName, nameof(userName));

            this.UserComments = userComments;
            this.NewChangeReason = changeReason;
            this.UserName = userName;
        }

        public string UserName { get; }

        public string UserComments { get; }

        public EventStatusChangeReason NewChangeReason { get; }
    }
}
