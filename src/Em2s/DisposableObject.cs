namespace FendaVia.Em2s
{
    /// <summary>
    /// Wraps an object so that a <c>using</c> statement disposes it when it is <see cref="IDisposable"/>.
    /// </summary>
    public sealed class DisposableObject<T> : IDisposable where T : class
    {
        /// <summary>
        /// Initializes a new instance wrapping <paramref name="object"/>.
        /// </summary>
        public DisposableObject(T @object)
        {
            this.Object = @object;
        }

        /// <summary>
        /// Gets the wrapped object.
        /// </summary>
        public T Object { get; }

        /// <summary>
        /// Disposes the wrapped object when it implements <see cref="IDisposable"/>.
        /// </summary>
        public void Dispose()
        {
            (this.Object as IDisposable)?.Dispose();
        }
    }
}
