namespace FendaVia.Em2s.Events
{
    /// <summary>
    /// Defines a method used to build an event definition by configuring some additional details of the definition's processing.
    /// </summary>
    public interface IEventDefinitionBuilder
    {
        /// <summary>
        /// Include severity method to an event definition.
        /// </summary>
        /// <param name="severityMethod">The severity method delegate.</param>
        /// <returns>The updated builder to enable further configuration of the object.</returns>
        IEventDefinitionBuilder WithSeverityMethod(IEventSeverityMethod severityMethod);

        /// <summary>
        /// Include severity method to an event occurrence.
        /// </summary>
        /// <param name="occurrenceSeverityMethod">The occurrence severity method delegate.</param>
        /// <returns>The updated builder to enable further configuration of the object.</returns>
        IEventDefinitionBuilder WithOccurrenceSeverityMethod(IEventOccurrenceSeverityMethod occurrenceSeverityMethod);

        /// <summary>
        /// Declares that the definition has a relative quantification - means that the event start time will be set from the 
        /// event's starting occurence.
        /// </summary>
        /// <returns>The updated builder to enable further configuration of the object.</returns>
        IEventDefinitionBuilder WithRelativeQuantification();

        /// <summary>
        /// Finishes the configuration and builds the <see cref="EventDefinition" /> object.
        /// </summary>
        /// <returns>The configured <see cref="EventDefinition" /> object.</returns>
        EventDefinition Register();
    }
}
