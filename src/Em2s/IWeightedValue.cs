namespace FendaVia.Em2s
{
    /// <summary>
    /// Represents a value with a weight.
    /// </summary>
    public interface IWeightedValue<T>
    {
        /// <summary>
        /// Gets the value.
        /// </summary>
        T Value { get; }

        /// <summary>
        /// Gets the weight of the value.
        /// </summary>
        double Weight { get; }
    }
}
