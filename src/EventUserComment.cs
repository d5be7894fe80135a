using System.Threading;

namespace FendaVia.Em2s.Events
{
    /// <summary>
    /// Represents the <see cref="Event" /> user comments.
    /// </summary>
    public sealed class EventUserComment
    {
        #region Fields

        private readonly string comment;
        private string userName;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="EventUserComment" /> class.
        /// </summary>
        /// <param name="comment">The comment.</param>
        public EventUserComment(string comment)
        {
            ValidationHelper.IsNotNull(comment, "comment");

            this.comment = comment;
            // The author is taken from the thread principal at construction. The setter can
            // replace it, but not with null.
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
        /// Gets the comment.
        /// </summary>
        /// <value>
        /// The comment.
        /// </value>
        public string Comment
        {
            get { return comment; }
        }

        #endregion
    }
}
