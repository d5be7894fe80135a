using FendaVia.Em2s.Model;

namespace FendaVia.Em2s.Execution
{
    /// <summary>
    /// Gives access to the running model.
    /// </summary>
    public interface IExecutionManager
    {
        /// <summary>
        /// Gets the store of the model's entities.
        /// </summary>
        IEntityStore EntityStore { get; }
    }
}
