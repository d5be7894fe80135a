namespace FendaVia.Em2s.Events
{
    /// <summary>
    /// Represents a <see cref="EventDataGeneratorConfigurationBase"/> for a non periodic event generation.
    /// </summary>
    public sealed class EventDataGeneratorConfiguration : EventDataGeneratorConfigurationBase
    {
    }
}
