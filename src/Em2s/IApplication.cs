namespace FendaVia.Em2s
{
    /// <summary>
    /// Represents an application that provides services.
    /// </summary>
    public interface IApplication
    {
        /// <summary>
        /// Returns the registered service of type <typeparamref name="T"/>.
        /// </summary>
        T GetService<T>() where T : class;
    }
}
