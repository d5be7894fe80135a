namespace FendaVia.Em2s
{
    /// <summary>
    /// Receives the progress of an operation.
    /// </summary>
    public interface IProgress
    {
        /// <summary>
        /// Reports the completed fraction (0 to 1) and a message.
        /// </summary>
        void Report(decimal value, string message);
    }
}
