namespace FendaVia.Em2s
{
    /// <summary>
    /// Represents an object that has an identifier.
    /// </summary>
    public interface IIdentifiable<T>
    {
        /// <summary>
        /// Gets the identifier.
        /// </summary>
        T Id { get; }
    }
}
