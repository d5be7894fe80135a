namespace FendaVia.Em2s.Events.Tests
{
    public class EventDefinitionTests
    {
        [Fact]
        public void DefinesAnEventWithItsMethodsAndFindsItRegistered()
        {
            var id = Guid.NewGuid();
            var definition = EventDefinition.Create(id, EventCategory.System, LocalizableString.FromString("Overload"),
                    StandardEventQuantificationMethods.WeightedMean, StandardEventOccurrenceQuantificationMethods.Average)
                .WithSeverityMethod(StandardEventSeverityMethods.Critical)
                .WithOccurrenceSeverityMethod(StandardOccurrenceSeverityMethods.Critical)
                .WithRelativeQuantification()
                .Register();

            Assert.Equal(id, definition.Id);
            Assert.Equal("Overload", definition.Name.Value);
            Assert.True(definition.IsRelativeQuantification);
            Assert.Same(StandardEventSeverityMethods.Critical, definition.SeverityMethod);
            Assert.Contains(definition, EventDefinition.Registered);
            Assert.Throws<InvalidOperationException>(() => EventDefinition.Create(id, EventCategory.System, LocalizableString.FromString("Again"),
                StandardEventQuantificationMethods.Max, StandardEventOccurrenceQuantificationMethods.Max).Register());
        }
    }
}
