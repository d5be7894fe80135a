namespace FendaVia.Em2s.Execution
{
    /// <summary>
    /// The application that runs the module: its services and its execution manager.
    /// </summary>
    public interface IExecutionApplication : IApplication
    {
        /// <summary>
        /// Gets the execution manager.
        /// </summary>
        IExecutionManager ExecutionManager { get; }
    }
}
