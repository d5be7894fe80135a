namespace FendaVia.Em2s
{
    /// <summary>
    /// Provides well-known <see cref="IProgress"/> instances.
    /// </summary>
    public static class Progress
    {
        /// <summary>
        /// Gets a progress that ignores every report.
        /// </summary>
        public static IProgress None { get; } = new NoProgress();

        private sealed class NoProgress : IProgress
        {
            public void Report(decimal value, string message)
            {
            }
        }
    }
}
