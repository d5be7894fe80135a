namespace FendaVia.Em2s.Events
{
    /// <summary>
    /// Represents a factory that creates objects of <see cref="IEventRepository"/> type.
    /// </summary>
    public interface IEventRepositoryFactory
    {
        /// <summary>
        /// Creates an object of type <see cref="IEventRepository"/> with default configuration.
        /// </summary>
        /// <returns>An object of <see cref="IEventRepository"/> type.</returns>
        IEventRepository Create();
    }
}
