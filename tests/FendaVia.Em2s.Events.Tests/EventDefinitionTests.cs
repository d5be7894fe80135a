/*
 * Checks event definitions: building one with its quantification and severity methods and
 * registering it, and the worked results of the standard methods on hand-built occurrences and
 * data.
 */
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
            // Register adds the definition to the global Registered list, so a second definition
            // with the same id is refused.
            Assert.Throws<InvalidOperationException>(() => EventDefinition.Create(id, EventCategory.System, LocalizableString.FromString("Again"),
                StandardEventQuantificationMethods.Max, StandardEventOccurrenceQuantificationMethods.Max).Register());
        }

        [Fact]
        public void StandardMethodsWeighByDurationAndTakeTheWorstSeverity()
        {
            EventOccurrence Occurrence(int startHour, int endHour, double quantification) =>
                new EventOccurrence(EventSource.System, TestHost.At(startHour)) { EndTime = TestHost.At(endHour), Quantification = quantification, Severity = EventSeverity.Warning };
            // Occurrences of 1 hour at 10, 3 hours at 20 and 0 hours at 100.
            var occurrences = new[] { Occurrence(0, 1, 10), Occurrence(2, 5, 20), Occurrence(6, 6, 100) };
            var data = new[] { EventData.Create(TestHost.At(0), 10), EventData.Create(TestHost.At(0).AddSeconds(10), 20, EventSeverity.Critical), EventData.Create(TestHost.At(0).AddSeconds(30), 30) };

            // Weighted by duration: (10*1 + 20*3 + 100*0) / 4 = 17.5, so the zero-length
            // occurrence has no weight, while Max still sees its 100.
            Assert.Equal(17.5, StandardEventQuantificationMethods.WeightedMean.Compute(occurrences));
            Assert.Equal(100, StandardEventQuantificationMethods.Max.Compute(occurrences));
            // Each value weighs the seconds until the next datum: (10*10 + 20*20) / 30 = 50/3. The
            // last datum, 30, has no following time and adds nothing, and the appended empty datum
            // changes nothing either.
            Assert.Equal(50.0 / 3, StandardEventOccurrenceQuantificationMethods.WeightedMean.Compute(data), 10);
            Assert.Equal(50.0 / 3, StandardEventOccurrenceQuantificationMethods.WeightedMean.Compute(data.Append(EventData.CreateEmpty(TestHost.At(1)))), 10);
            // Average ignores the empty datum: (10 + 20 + 30) / 3 = 20.
            Assert.Equal(20, StandardEventOccurrenceQuantificationMethods.Average.Compute(data.Append(EventData.CreateEmpty(TestHost.At(1)))));
            // Severity takes the worst: the one Critical datum makes the occurrence Critical,
            // while the single datum given no severity yields Warning.
            Assert.Equal(EventSeverity.Critical, StandardOccurrenceSeverityMethods.Default.Compute(data));
            Assert.Equal(EventSeverity.Warning, StandardOccurrenceSeverityMethods.Default.Compute(data.Take(1)));
            Assert.Equal(EventSeverity.Warning, StandardEventSeverityMethods.Default.Compute(occurrences));
            occurrences[2].Severity = EventSeverity.Critical;
            // Raising one occurrence to Critical raises the event.
            Assert.Equal(EventSeverity.Critical, StandardEventSeverityMethods.Default.Compute(occurrences));
        }
    }
}
