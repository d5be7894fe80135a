namespace FendaVia.Em2s.ComponentModel
{
    /// <summary>
    /// A child progress that forwards to its parent: values unchanged (they are fractions of the
    /// parent's whole, 0 to 1), messages indented by two spaces. A report without a value repeats
    /// the last value forwarded; a report without a message forwards a <see langword="null"/> message.
    /// </summary>
    public sealed class IndentedProgress : IProgress
    {
        private const string Indent = "  ";

        private readonly IProgress parent;
        private readonly object sync = new object();
        private decimal lastValue;

        /// <summary>
        /// Initializes a new instance of the <see cref="IndentedProgress"/> class.
        /// </summary>
        /// <param name="parent">The progress to forward to.</param>
        public IndentedProgress(IProgress parent)
        {
            ValidationHelper.IsNotNull(parent, nameof(parent));
            this.parent = parent;
        }

        /// <summary>
        /// Reports a value and a message.
        /// </summary>
        public void Report(decimal value, string message)
        {
            lock (sync)
            {
                lastValue = value;
                parent.Report(value, message == null ? null : Indent + message);
            }
        }

        /// <summary>
        /// Reports a value only.
        /// </summary>
        public void Report(decimal value)
        {
            Report(value, null);
        }

        /// <summary>
        /// Reports a message only, at the last value reported.
        /// </summary>
        public void Report(string message)
        {
            lock (sync)
            {
                parent.Report(lastValue, message == null ? null : Indent + message);
            }
        }
    }
}
